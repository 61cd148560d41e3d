/*
 * Decodes RIFF Wave data whose samples are stored uncompressed, so decoding means finding the
 * sample bytes and copying them out. Open walks the header once under a lock, fills Format and
 * Length, and records where the data chunk's bytes begin. Position and Read then convert between
 * sample frames and byte offsets from that origin, reading straight from the base stream.
 */
using System;
using System.IO;
using System.Text;

namespace SounDecoder
{
    /// <summary>
    /// Represents a <see cref="SoundDecoder">sound decoder</see> that handles
    /// a data stream with uncompressed PCM in RIFF Wave bitstream.
    /// </summary>
    public class WaveLpcmDecoder : SoundDecoder
    {
        /// <summary>
        /// Creates a new instance of <c>WaveLpcmDecoder</c> class within the given input stream.
        /// </summary>
        /// <param name="source">
        /// The input stream from which this decoder converts encoded sound data to sound samples.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <c>source</c> is <c>null</c>.
        /// </exception>
        /// <exception cref="InvalidDataException">
        /// <c>source</c> does not support reading and seeking.
        /// </exception>
        public WaveLpcmDecoder(Stream source)
            : base(source)
        {
            if (source.CanRead == false || source.CanSeek == false)
                throw new InvalidDataException();

            // The reader wraps the synchronized base stream, so header reads and sample reads
            // share one stream position.
            binaryReader = new BinaryReader(this.BaseStream);
            openLock = new object();
        }

        protected override void Dispose(bool disposing)
        {
            if (this.Disposed) return;

            if (disposing)
                binaryReader.Close();

            this.binaryReader = null;
            base.Dispose(disposing);
        }

        public override void Open()
        {
            Stream stream = this.BaseStream;
            BinaryReader reader = this.binaryReader;
            Encoding ascii = Encoding.ASCII;
            SoundFormat format = new SoundFormat();
            UInt32 size;

            // The lock makes the header walk one unbroken sequence, so two concurrent Open calls
            // cannot interleave their seeks and reads; the second one sees Opened and returns.
            lock (openLock)
            {
                if (Opened) return;
                if (Disposed) throw new ObjectDisposedException("this");

                //
                // Read the format header:
                //

                stream.Position = 0;

                if (ascii.GetString(reader.ReadBytes(4)) != "RIFF")
                    throw new InvalidDataException();
                reader.ReadUInt32();

                if (ascii.GetString(reader.ReadBytes(4)) != "WAVE")
                    throw new InvalidDataException();
                if (ascii.GetString(reader.ReadBytes(4)) != "fmt ")
                    throw new InvalidDataException();
                // Sixteen bytes is the fixed part read below; the declared size is kept so any
                // extension bytes after it can be skipped.
                if ((size = reader.ReadUInt32()) < 16)
                    throw new InvalidDataException();

                if (reader.ReadInt16() != 1)
                    throw new InvalidDataException();
                format.Channels = reader.ReadInt16();
                format.SamplesPerSecond = reader.ReadInt32();
                // Skips the average byte rate and the stored block alignment; BlockAlign comes
                // from SoundFormat once channels and bits are set.
                reader.ReadInt32();
                reader.ReadInt16();
                format.BitsPerSample = reader.ReadInt16();

                if (format.Channels <= 0 || format.BitsPerSample <= 0 || format.BlockAlign <= 0)
                    throw new InvalidDataException();

                // For a plain 16-byte chunk this adds 0; for an 18-byte chunk it skips the 2 extra
                // bytes. A chunk of odd size is followed by a pad byte.
                stream.Position += size - 16 + (size & 1);

                this.Format = format;

                //
                // Read the sample data size:
                //

                try
                {
                    // Chunks before the data chunk are skipped by their declared size. At the end
                    // of the stream ReadBytes returns fewer than four bytes, the tag cannot match,
                    // and the following ReadUInt32 throws EndOfStreamException, which becomes
                    // InvalidDataException. An odd size is followed by a pad byte, skipped too.
                    while (ascii.GetString(reader.ReadBytes(4)) != "data")
                    {
                        size = reader.ReadUInt32();
                        stream.Position += size + (size & 1);
                    }
                }
                catch (EndOfStreamException)
                {
                    throw new InvalidDataException();
                }

                UInt32 dataSize = reader.ReadUInt32();
                this.dataOrigin = stream.Position;
                // Length is clipped to the bytes actually present: a declared 1000-byte chunk with
                // 800 bytes left and a BlockAlign of 4 gives 200 frames, and integer division
                // drops any partial trailing frame.
                this.Length = Math.Min(dataSize, Math.Max(0, stream.Length - this.dataOrigin))
                    / format.BlockAlign;

                // Set last, so other members keep throwing InvalidOperationException until the
                // header has been fully parsed.
                Opened = true;
            }
        }

        public override long Position
        {
            get
            {
                if (!this.Opened)
                    throw new InvalidOperationException();
                if (Disposed)
                    throw new ObjectDisposedException("this");

                // Derived from the shared stream position, so it advances with every Read: with
                // dataOrigin 44 and a BlockAlign of 4, the stream at byte 84 gives position 10.
                return (this.BaseStream.Position - this.dataOrigin)
                    / this.Format.BlockAlign;
            }
            set
            {
                if (!this.Opened)
                    throw new InvalidOperationException();
                if (Disposed)
                    throw new ObjectDisposedException("this");
                // Length itself is accepted, which places the decoder at the end, where Read
                // returns 0.
                if (value < 0 || value > this.Length)
                    throw new ArgumentOutOfRangeException();

                this.BaseStream.Position = this.dataOrigin + this.Format.BlockAlign * value;
            }
        }

        public override int Read(Array data, int offset, int length)
        {
            short blockAlign;

            // bounds checking:
            if (!this.Opened)
                throw new InvalidOperationException();
            if (Disposed)
                throw new ObjectDisposedException("this");
            if (data == null)
                throw new ArgumentNullException();
            if (offset < 0 || length < 0)
                throw new ArgumentOutOfRangeException();

            blockAlign = this.Format.BlockAlign;
            // Offset and length are byte counts and must cover whole frames; with a BlockAlign of
            // 4, an offset of 6 is rejected.
            if (offset % blockAlign != 0 || length % blockAlign != 0)
                throw new ArgumentException();

            // clip the length to the remaining sample data:
            length = (int)(((this.Length - this.Position) * blockAlign) < length
                ? ((this.Length - this.Position) * blockAlign) : length);
            // The request has been clipped to the bytes remaining: Length 200, position 190 and a
            // BlockAlign of 4 leave 40 bytes, so a 100-byte request becomes 40.
            if (length == 0)
                return 0;

            // fast path for byte arrays:
            if (data.GetType() == typeof(byte[]))
            {
                byte[] readBuffer = (byte[])data;
                int readOffset = offset,
                    readLength = length,
                    readBytes;

                // Stream.Read may return fewer bytes than asked, so the loop repeats until the
                // request is met or the stream returns 0.
                while (readLength > 0)
                {
                    readBytes = BaseStream.Read(readBuffer, readOffset, readLength);
                    if (readBytes == 0) break;

                    readOffset += readBytes;
                    readLength -= readBytes;
                }

                // Subtracting what was left unread makes the result count only the bytes actually
                // stored.
                length -= readLength;
            }

            // slow path for arrays of other types:
            else
            {
                int readOffset = 0,
                    readLength = length,
                    readBytes;
                // Arrays of other element types are filled by a block copy from this temporary
                // byte buffer, with offset treated as a byte offset into data.
                byte[] readBuffer = new byte[length];

                while (readLength > 0)
                {
                    readBytes = BaseStream.Read(readBuffer, readOffset, readLength);
                    if (readBytes == 0) break;

                    readOffset += readBytes;
                    readLength -= readBytes;
                }

                length -= readLength;
                Buffer.BlockCopy(readBuffer, 0, data, offset, length);
            }

            return length;
        }

        private BinaryReader binaryReader;
        private object openLock;
        private long dataOrigin;
    }
}
