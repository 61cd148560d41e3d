/*
 * Decodes FLAC streams through libFLAC's stream decoder. Open creates the native decoder, hands it
 * a GCHandle to this object as client data and the read, seek, tell, length, eof, write, metadata
 * and error callbacks, and decodes the metadata, whose stream info gives Format and Length. The
 * write callback appends each decoded frame as interleaved little-endian PCM to a pending buffer
 * that Read hands out; seeking clears it and lets libFLAC refill it from the target sample. The
 * subclasses choose the plain or the Ogg initializer.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace SounDecoder
{
    /// <summary>
    /// Represents a <see cref="SoundDecoder">sound decoder</see> for FLAC bitstreams.
    /// </summary>
    public abstract class FlacDecoder : SoundDecoder
    {
        protected FlacDecoder(Stream source)
            : base(source)
        {
            this.DecoderLock = new object();

            if (source.CanRead == false || source.CanSeek == false)
                throw new InvalidDataException();
        }

        /// <summary>
        /// Initializes the native decoder with this class's callbacks; the subclass picks the
        /// container.
        /// </summary>
        protected abstract Helper.StreamDecoderInitStatus InitializeStream(IntPtr decoder, IntPtr clientData);

        protected Helper.ReadFunction ReadCallback { get; set; }
        protected Helper.SeekFunction SeekCallback { get; set; }
        protected Helper.TellFunction TellCallback { get; set; }
        protected Helper.LengthFunction LengthCallback { get; set; }
        protected Helper.EofFunction EofCallback { get; set; }
        protected Helper.WriteFunction WriteCallback { get; set; }
        protected Helper.MetadataFunction MetadataCallback { get; set; }
        protected Helper.ErrorFunction ErrorCallback { get; set; }

        protected IntPtr Decoder;
        protected object DecoderLock;
        protected GCHandle DecoderHandle;

        private SoundFormat streamFormat;
        private long streamLength = -1;
        private bool streamError;
        private byte[] pending = new byte[0];
        private int pendingOffset, pendingLength;
        private long position;

        protected override void Dispose(bool disposing)
        {
            if (this.Disposed) return;

            if (this.Opened)
            {
                Helper.Finish(this.Decoder);
                Helper.Delete(this.Decoder);
                this.DecoderHandle.Free();
            }

            this.Decoder = IntPtr.Zero;
            base.Dispose(disposing);
        }

        public override void Open()
        {
            lock (this.DecoderLock)
            {
                if (this.Opened)
                    return;
                if (this.Disposed)
                    throw new ObjectDisposedException("this");

                this.BaseStream.Position = 0;

                IntPtr decoder = (this.Decoder = Helper.New());
                if (decoder == IntPtr.Zero)
                    throw new InvalidOperationException();

                this.DecoderHandle = GCHandle.Alloc(this);
                try
                {
                    if (InitializeStream(decoder, (IntPtr)this.DecoderHandle) != Helper.StreamDecoderInitStatus.OK)
                        throw new InvalidDataException();

                    try
                    {
                        // The metadata callback fills the format and the length from the stream
                        // info; a stream without one is not FLAC.
                        if (!Helper.ProcessUntilEndOfMetadata(decoder) || this.streamError ||
                            this.streamLength < 0)
                            throw new InvalidDataException();
                        if (this.streamFormat.Channels <= 0 || this.streamFormat.BitsPerSample <= 0)
                            throw new InvalidDataException();

                        this.Format = this.streamFormat;
                        this.Length = this.streamLength;
                    }
                    catch (Exception)
                    {
                        Helper.Finish(decoder);
                        throw;
                    }
                }
                catch (Exception)
                {
                    Helper.Delete(decoder);
                    this.Decoder = IntPtr.Zero;
                    this.DecoderHandle.Free();
                    throw;
                }

                this.Opened = true;
            }
        }

        public override long Position
        {
            get
            {
                if (!this.Opened)
                    throw new InvalidOperationException();
                if (this.Disposed)
                    throw new ObjectDisposedException("this");

                return this.position;
            }
            set
            {
                if (!this.Opened)
                    throw new InvalidOperationException();
                if (this.Disposed)
                    throw new ObjectDisposedException("this");
                if (value < 0 || value > this.Length)
                    throw new ArgumentOutOfRangeException();

                lock (this.DecoderLock)
                {
                    this.pendingOffset = this.pendingLength = 0;
                    // Seeking to Length leaves nothing to read, so libFLAC is not asked for it;
                    // otherwise the seek decodes the frame from the target sample on through the
                    // write callback.
                    if (value < this.Length && !Helper.SeekAbsolute(this.Decoder, (ulong)value))
                    {
                        Helper.Flush(this.Decoder);
                        throw new InvalidOperationException();
                    }
                    this.position = value;
                }
            }
        }

        public override int Read(Array data, int offset, int length)
        {
            if (!this.Opened)
                throw new InvalidOperationException();
            if (Disposed)
                throw new ObjectDisposedException("this");
            if (data == null)
                throw new ArgumentNullException();
            if (offset < 0 || length < 0)
                throw new ArgumentOutOfRangeException();

            short blockAlign = this.Format.BlockAlign;
            if (offset % blockAlign != 0 || length % blockAlign != 0)
                throw new ArgumentException();

            lock (this.DecoderLock)
            {
                length = (int)Math.Min((this.Length - this.position) * blockAlign, length);

                int done = 0;
                while (done < length)
                {
                    if (this.pendingLength == 0)
                    {
                        // Each call decodes one frame into the pending buffer; the end of the
                        // stream or an error leaves it empty.
                        if (!Helper.ProcessSingle(this.Decoder) || this.pendingLength == 0)
                            break;
                    }

                    int count = Math.Min(this.pendingLength, length - done);
                    Buffer.BlockCopy(this.pending, this.pendingOffset, data, offset + done, count);
                    this.pendingOffset += count;
                    this.pendingLength -= count;
                    done += count;
                }

                this.position += done / blockAlign;
                return done;
            }
        }

        /// <summary>
        /// Replaces the pending buffer with one frame's samples, interleaved and little-endian, in
        /// whole bytes; 8-bit samples are made unsigned as in RIFF Wave.
        /// </summary>
        private void AppendFrame(int blockSize, int channels, int bitsPerSample, IntPtr buffer)
        {
            int bytesPerSample = (bitsPerSample + 7) / 8;
            int size = blockSize * channels * bytesPerSample;
            if (this.pending.Length < size)
                this.pending = new byte[size];

            int[] samples = new int[blockSize];
            for (int channel = 0; channel < channels; channel++)
            {
                Marshal.Copy(Marshal.ReadIntPtr(buffer, channel * IntPtr.Size), samples, 0, blockSize);
                for (int i = 0; i < blockSize; i++)
                {
                    int sample = bytesPerSample == 1 ? samples[i] + 128 : samples[i];
                    int at = (i * channels + channel) * bytesPerSample;
                    for (int b = 0; b < bytesPerSample; b++)
                        this.pending[at + b] = (byte)(sample >> (8 * b));
                }
            }

            this.pendingOffset = 0;
            this.pendingLength = size;
        }

        /// <summary>
        /// The libFLAC stream decoder calls and the callbacks that serve it from the base stream.
        /// </summary>
        protected static class Helper
        {
            private const string Library = "libFLAC.dll";

            public enum StreamDecoderInitStatus
            {
                OK = 0,
                UnsupportedContainer = 1,
                InvalidCallbacks = 2,
                MemoryAllocationError = 3,
                ErrorOpeningFile = 4,
                AlreadyInitialized = 5
            }

            #region Native Functions
            [DllImport(Library, EntryPoint = "FLAC__stream_decoder_new")]
            public static extern IntPtr New();

            [DllImport(Library, EntryPoint = "FLAC__stream_decoder_delete")]
            public static extern void Delete(IntPtr decoder);

            [DllImport(Library, EntryPoint = "FLAC__stream_decoder_init_stream")]
            public static extern StreamDecoderInitStatus InitializeStream(IntPtr decoder,
                ReadFunction read, SeekFunction seek, TellFunction tell, LengthFunction length,
                EofFunction eof, WriteFunction write, MetadataFunction metadata,
                ErrorFunction error, IntPtr clientData);

            [DllImport(Library, EntryPoint = "FLAC__stream_decoder_init_ogg_stream")]
            public static extern StreamDecoderInitStatus InitializeOggStream(IntPtr decoder,
                ReadFunction read, SeekFunction seek, TellFunction tell, LengthFunction length,
                EofFunction eof, WriteFunction write, MetadataFunction metadata,
                ErrorFunction error, IntPtr clientData);

            [DllImport(Library, EntryPoint = "FLAC__stream_decoder_finish")]
            public static extern bool Finish(IntPtr decoder);

            [DllImport(Library, EntryPoint = "FLAC__stream_decoder_flush")]
            public static extern bool Flush(IntPtr decoder);

            [DllImport(Library, EntryPoint = "FLAC__stream_decoder_process_until_end_of_metadata")]
            public static extern bool ProcessUntilEndOfMetadata(IntPtr decoder);

            [DllImport(Library, EntryPoint = "FLAC__stream_decoder_process_single")]
            public static extern bool ProcessSingle(IntPtr decoder);

            [DllImport(Library, EntryPoint = "FLAC__stream_decoder_seek_absolute")]
            public static extern bool SeekAbsolute(IntPtr decoder, ulong sample);
            #endregion

            #region Native Callbacks
            // Status codes: read 0 continue, 1 end of stream, 2 abort; seek, tell and length 0 OK,
            // 1 error; write 0 continue.
            public delegate int ReadFunction(IntPtr decoder, IntPtr buffer, ref UIntPtr bytes, IntPtr clientData);
            public delegate int SeekFunction(IntPtr decoder, ulong offset, IntPtr clientData);
            public delegate int TellFunction(IntPtr decoder, out ulong offset, IntPtr clientData);
            public delegate int LengthFunction(IntPtr decoder, out ulong length, IntPtr clientData);
            public delegate int EofFunction(IntPtr decoder, IntPtr clientData);
            public delegate int WriteFunction(IntPtr decoder, IntPtr frame, IntPtr buffer, IntPtr clientData);
            public delegate void MetadataFunction(IntPtr decoder, IntPtr metadata, IntPtr clientData);
            public delegate void ErrorFunction(IntPtr decoder, int status, IntPtr clientData);

            private static FlacDecoder GetDecoder(IntPtr clientData)
            {
                return (FlacDecoder)((GCHandle)clientData).Target;
            }

            public static int ReadCallback(IntPtr decoder, IntPtr buffer, ref UIntPtr bytes, IntPtr clientData)
            {
                try
                {
                    Stream stream = GetDecoder(clientData).BaseStream;
                    byte[] data = new byte[(int)Math.Min((ulong)bytes, int.MaxValue)];
                    int read = stream.Read(data, 0, data.Length);
                    Marshal.Copy(data, 0, buffer, read);
                    bytes = (UIntPtr)read;
                    return read == 0 ? 1 : 0;
                }
                catch (Exception)
                {
                    bytes = UIntPtr.Zero;
                    return 2;
                }
            }

            public static int SeekCallback(IntPtr decoder, ulong offset, IntPtr clientData)
            {
                try
                {
                    GetDecoder(clientData).BaseStream.Position = (long)offset;
                    return 0;
                }
                catch (Exception)
                {
                    return 1;
                }
            }

            public static int TellCallback(IntPtr decoder, out ulong offset, IntPtr clientData)
            {
                offset = (ulong)GetDecoder(clientData).BaseStream.Position;
                return 0;
            }

            public static int LengthCallback(IntPtr decoder, out ulong length, IntPtr clientData)
            {
                length = (ulong)GetDecoder(clientData).BaseStream.Length;
                return 0;
            }

            public static int EofCallback(IntPtr decoder, IntPtr clientData)
            {
                Stream stream = GetDecoder(clientData).BaseStream;
                return stream.Position >= stream.Length ? 1 : 0;
            }

            /// <summary>
            /// The frame header starts with its block size, sample rate, channels, channel
            /// assignment and bits per sample, each 32 bits.
            /// </summary>
            public static int WriteCallback(IntPtr decoder, IntPtr frame, IntPtr buffer, IntPtr clientData)
            {
                GetDecoder(clientData).AppendFrame(Marshal.ReadInt32(frame, 0),
                    Marshal.ReadInt32(frame, 8), Marshal.ReadInt32(frame, 16), buffer);
                return 0;
            }

            /// <summary>
            /// Only the stream info block (type 0) is read: its data starts at byte 16, with the
            /// sample rate, channels and bits per sample at 16, 20 and 24 and the total samples at
            /// 32 within it.
            /// </summary>
            public static void MetadataCallback(IntPtr decoder, IntPtr metadata, IntPtr clientData)
            {
                if (Marshal.ReadInt32(metadata, 0) != 0)
                    return;

                FlacDecoder target = GetDecoder(clientData);
                target.streamFormat = new SoundFormat
                {
                    SamplesPerSecond = Marshal.ReadInt32(metadata, 16 + 16),
                    Channels = (short)Marshal.ReadInt32(metadata, 16 + 20),
                    BitsPerSample = (short)((Marshal.ReadInt32(metadata, 16 + 24) + 7) / 8 * 8)
                };
                target.streamLength = Marshal.ReadInt64(metadata, 16 + 32);
            }

            public static void ErrorCallback(IntPtr decoder, int status, IntPtr clientData)
            {
                GetDecoder(clientData).streamError = true;
            }
            #endregion
        }
    }
}
