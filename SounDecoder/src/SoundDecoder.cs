/*
 * Defines the shared contract for sound decoders and the signature sniffing that picks one. A
 * caller passes a readable, seekable stream to Identify, which checks signature bytes at fixed
 * offsets and builds a matching decoder without opening it. The caller then calls Open, after
 * which Format, Length, Position and Read become usable. The base class wraps the stream in a
 * synchronized wrapper that subclasses read through, and it owns that stream's disposal.
 * ReadEntireData combines Format, Length, Position and Read to rewind and pull every sample into
 * one typed array.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace SounDecoder
{
    /// <summary>
    /// The <c>SoundDecoder</c> class is the abstract framework for actual sound decoders.
    /// </summary>
    public abstract class SoundDecoder : IDisposable
    {
        /// <summary>
        /// The decoder invokes this method to open the decoder.
        /// This method should not block the caller.
        /// If the decoder is already opened, this method should exit immediately.
        /// </summary>
        public abstract void Open();

        /// <summary>
        /// If this decoder is opened, this method is invoked to get or set the position of
        /// the decoder. The position is measured in PCM samples; this property
        /// allows sound parts to read the audio data without the knowledge of its format.
        /// </summary>
        /// <returns>
        /// If this decoder is opened, the current position in the decoder. Undefined behavior
        /// otherwise.
        /// </returns>
        /// <param name="value">The new position.</param>
        public abstract long Position { get; set; }

        /// <summary>
        /// If this decoder is opened, this method is invoked to read the given number of bytes of
        /// PCM audio data from this decoder. The data is written to the array from the specified
        /// index.
        /// If less bytes are actually read, the position in this decoder is moved to the end of
        /// actually read data.
        /// </summary>
        /// <param name="data">The byte array to which the data is written.</param>
        /// <param name="offset">The offset at where the data is written to.</param>
        /// <param name="length">The number of bytes of actually read.</param>
        /// <returns>
        /// The number of actually read bytes. This might be lower than the given length   if
        /// there are not enough remaining audio data in this decoder.
        /// The caller should ensure the given length is not greater than the remaining size in
        /// this decoder.
        /// </returns>
        /// <remarks>This method is called synchronously from the provider or in parts.</remarks>
        public abstract int Read(Array data, int offset, int length);

        /// <summary>
        /// Initializes an instance of the abstract <c>SoundDecoder</c> class.
        /// </summary>
        /// <param name="source">
        /// The source stream from which the decoder reads. The stream must be readable and
        /// seekable.
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// The given source stream is <c>null</c>.
        /// </exception>
        protected SoundDecoder(Stream source)
        {
            if (source == null) throw new ArgumentNullException();

            this.Disposed = false;
            // Subclasses reach the source only through this synchronized wrapper, so single stream
            // calls from different threads do not interleave; multi-step sequences still need
            // their own locks, which the derived Open methods take.
            this.BaseStream = Stream.Synchronized(source);
        }

        ~SoundDecoder()
        {
            // The virtual call still reaches derived overrides, so a subclass can free unmanaged
            // resources it holds even when Dispose was never called.
            this.Dispose(false);
        }

        /// <summary>
        /// Gets a value indicating whether this decoder is opened.
        /// </summary>
        /// <returns><c>true</c> if this decoder is open; otherwise, <c>false</c>.</returns>
        public bool Opened { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether this decoder is disposed.
        /// </summary>
        /// <returns><c>true</c> if this decoder is disposed; otherwise, <c>false</c>.</returns>
        public bool Disposed { get; private set; }

        /// <summary>
        /// Releases all resources used by this <c>SoundDecoder</c>.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            // Dispose has already released everything, so the finalizer's second pass is skipped.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the unmanaged resources used by the sound decoder and optionally releases
        /// the managed resources.
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> to release both managed and unmanaged resources;
        /// <c>false</c> to release only unmanaged resources.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // Makes any further Dispose call a no-op.
            if (Disposed) return;

            // Managed objects are touched only on an explicit Dispose; during finalization the
            // wrapped stream may already have been finalized itself.
            if (disposing)
                this.BaseStream.Dispose();

            // Nulling the reference makes BaseStream report null after disposal, as its
            // documentation states.
            this.BaseStream = null;
            this.Disposed = true;
        }

        /// <summary>
        /// Gets the base stream of this decoder, or <c>null</c> if this decoder is disposed.
        /// </summary>
        /// <value>The base stream of this decoder.</value>
        public Stream BaseStream { get; private set; }

        private SoundFormat format;

        /// <summary>
        /// Gets the <see cref="SoundFormat">format</see> of sound data from this decoder.
        /// </summary>
        /// <value>The format of sound data.</value>
        public SoundFormat Format
        {
            get
            {
                // The opened check comes first, so a decoder that was never opened reports
                // InvalidOperationException even after disposal, while one that was opened and
                // later disposed reports ObjectDisposedException.
                if (!Opened)
                    throw new InvalidOperationException();
                if (Disposed)
                    throw new ObjectDisposedException("this");

                return this.format;
            }
            protected set
            {
                this.format = value;
            }
        }

        private long length;

        /// <summary>
        /// Gets the number of PCM samples available in sound data, in PCM samples.
        /// </summary>
        /// <value>The remain length of sound data, in PCM samples.</value>
        public long Length
        {
            get
            {
                if (!Opened)
                    throw new InvalidOperationException();
                if (Disposed)
                    throw new ObjectDisposedException("this");

                return this.length;
            }
            protected set
            {
                this.length = value;
            }
        }

        /// <summary>
        /// Loads the entire PCM data from this sound decoder into an array of the given element type.
        /// </summary>
        /// <returns>An array that contains the PCM data loaded from this <c>SoundDecoder</c>.</returns>
        public Array ReadEntireData(Type type)
        {
            // check for whether this decoder is opened:
            if (!Opened)
                throw new InvalidOperationException();

            // check for whether this decoder is disposed:
            if (Disposed)
                throw new ObjectDisposedException("this");

            // calculate the size of PCM data, in bytes:
            Array returned;
            // The byte count of all samples is BlockAlign bytes per frame times the frame count;
            // for example, a BlockAlign of 4 and a Length of 44100 give 176400 bytes.
            long length = Format.BlockAlign * Length;

            // The result must fit both an array length and the int byte count that Read takes.
            if (length > int.MaxValue)
                throw new InvalidOperationException();

            // create the buffer array:
            returned = Array.CreateInstance(type, (int)(length / Marshal.SizeOf(type)));

            // read the entire PCM data into the array:
            Position = 0;
            // Dividing by the element size turns 176400 bytes into 88200 elements of a two-byte
            // type. Position is reset first so the read starts at the first frame whatever earlier
            // reads did, and the count passed is in bytes because Read measures lengths in bytes.
            Read(returned, 0, (int)length);

            return returned;
        }

        /// <summary>
        /// Identifies the <see cref="SoundDecoder">sound decoder</see> that is suitable
        /// for the given sound data and
        /// decodes the sound data to its most optimized format for playback.
        /// </summary>
        /// <param name="source">
        /// The source stream from which encoded sound data is decoded.
        /// The stream must be readable and seekable.
        /// </param>
        /// <returns>A suitable sound decoder for the given sound data.</returns>
        /// <exception cref="System.ArgumentNullException">
        /// The given source stream is <c>null</c>.
        /// </exception>
        /// <exception cref="System.IO.InvalidDataException">
        /// No decoder is suitable for the given sound data.
        /// </exception>
        /// <remarks>
        /// This method identifies the decoder for the given sound data
        /// according to the magic number (file signature) at the beginning of the source stream.
        /// If not enough bytes are available from the given stream,
        /// <see cref="System.IO.InvalidDataException"/> is thrown.
        /// This method does not throw <see cref="System.IO.EndOfStreamException"/>.
        /// </remarks>
        public static SoundDecoder Identify(Stream source)
        {
            Encoding ASCII = Encoding.ASCII;
            // Six bytes is the longest signature compared, the Ogg "vorbis" identifier; the
            // shorter checks use a prefix of this buffer.
            byte[] buffer = new byte[6];
            string signature;

            // check for whether the source stream is null:
            if (source == null) throw new ArgumentNullException();

            // read the magic number:
            source.Position = 0;
            // The source is positioned explicitly, so wherever the caller left it does not matter.
            source.Read(buffer, 0, 4);
            signature = ASCII.GetString(buffer, 0, 4);

            if (signature == "RIFF")
            {
                // The RIFF header holds a four-byte size after its tag, so the form type starts at
                // byte 8.
                source.Position = 8;
                source.Read(buffer, 0, 6);
                signature = ASCII.GetString(buffer, 0, 4);

                if (signature == "WAVE")
                {
                    // With the "fmt " chunk directly after the form type, its id and size fill
                    // bytes 12 to 19, and the format tag starts at byte 20.
                    source.Position = 20;
                    source.Read(buffer, 0, 2);

                    // The tag is a little-endian 16-bit value, so bytes 1 then 0 encode tag 1. Any
                    // other tag, or another first chunk, falls through to the ID3 check and then
                    // to the exception.
                    if (buffer[0] == 1 && buffer[1] == 0)
                        // the format tag indicates uncompressed PCM:
                        return new WaveLpcmDecoder(source);
                }
            }
            else if (signature == "OggS")
            {
                // An Ogg page header is 27 bytes. With a one-entry segment table the first packet
                // starts at byte 28, and both the Vorbis and the Ogg FLAC first packets put a
                // one-byte type before their identifier, hence offset 29.
                source.Position = 29;
                source.Read(buffer, 0, 6);
                signature = ASCII.GetString(buffer);

                // All six bytes are compared here; the FLAC check below reuses the same read and
                // looks only at the first four.
                if (signature == "vorbis")
                    return new OggVorbisDecoder(source);

                signature = ASCII.GetString(buffer, 0, 4);

                if (signature == "FLAC")
                    return new OggFlacDecoder(source);
            }
            else if (signature == "fLaC")
                return new NativeFlacDecoder(source);

            // When the first four bytes matched no known tag, the buffer still holds them, so this
            // compares the first three against the ID3 tag marker.
            signature = ASCII.GetString(buffer, 0, 3);

            if (signature == "ID3")
                return new MpegAudioDecoder(source);

            // Reached for every signature that no branch above accepts. No decoder is opened here,
            // so callers must still call Open on any decoder that is returned.
            throw new InvalidDataException();
        }
    }
}
