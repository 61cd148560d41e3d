/*
 * Decodes Ogg Vorbis streams by driving a native vorbisfile-style library through P/Invoke,
 * requesting 16-bit signed little-endian samples. Open allocates the native decoder state and a
 * GCHandle to this object, then gives the native side read, seek and tell callbacks. Those
 * callbacks recover the decoder from the handle and serve each request from the synchronized base
 * stream. After Open, Position and Read call the native tell, seek and decode functions under
 * DecoderLock. Dispose releases the native state and the handle.
 */
using System;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;

namespace SounDecoder
{
    /// <summary>
    /// Represents a <see cref="SoundDecoder">sound decoder</see> that handles
    /// a data stream with Ogg Vorbis bitstream and all of that bitstream's
    /// specifications.
    /// </summary>
    public class OggVorbisDecoder : SoundDecoder
    {
        /// <summary>
        /// The number of bits per sample given from this decoder while decoding.
        /// </summary>
        /// <remarks>
        /// Although this decoder may not be concerned with bits per sample in source stream,
        /// this value is exactly specified since this decoder interfaces with native
        /// code.
        /// </remarks>
        public const int BitsPerSample = 16;

        /// <summary>
        /// Creates a new instance of <c>OggVorbisDecoder</c> class within the given input stream.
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
        public OggVorbisDecoder(Stream source)
            : base(source)
        {
            // Open, Position and Read all synchronize on this object.
            this.DecoderLock = new object();

            if (source.CanRead == false || source.CanSeek == false)
                throw new InvalidDataException();

            // The reader serves the native read callback, while seeks and tells use BaseStream
            // directly; both share one stream position.
            binaryReader = new BinaryReader(this.BaseStream);
        }

        protected override void Dispose(bool disposing)
        {
            if (this.Disposed) return;

            // Native state exists only after a successful Open, because Open frees it on failure.
            // It is released here even during finalization, since the garbage collector cannot
            // reclaim it.
            if (this.Opened)
            {
                // calls Ogg Vorbis library for releasing memory:
                Helper.Clear(this.OggVorbisFile);
                // ov_clear releases what the decoder allocated inside the structure; the structure
                // itself, from NewOggVorbisFile, is freed next.
                Helper.DeleteOggVorbisFile(this.OggVorbisFile);
                // Frees the handle that lets the callbacks reach this object.
                this.DecoderHandle.Free();
            }

            if (disposing)
                binaryReader.Close();

            this.binaryReader = null;
            this.OggVorbisFile = IntPtr.Zero;
            this.DecoderLock = null;

            base.Dispose(disposing);
        }

        public override void Open()
        {
            // Dispose clears DecoderLock, so a disposed decoder is refused before the lock.
            if (this.Disposed)
                throw new ObjectDisposedException("this");

            lock (this.DecoderLock)
            {
                // opens this decoder only if it has never opened:
                if (!this.Opened)
                {
                    // check if this Decoder object has been disposed:
                    if (this.Disposed)
                        throw new ObjectDisposedException("this");

                    // Start of this block is anticipated the thread-safeness of the synchronized
                    // stream that is passed into it.
                    // If a part from the sound provider or a thread-unaware object executed this
                    // statement and in turn calls this method, at the same time the decoder object
                    // is initializing, the stream position could be changed to an unexpected value.
                    // The lock object ensures this block is executed only by one thread in a time.
                    this.BaseStream.Position = 0;

                    // open and get the pointer to OggVorbis_File object in unmanaged heap:
                    IntPtr oggVorbisFile = (this.OggVorbisFile = Helper.NewOggVorbisFile());

                    // allocate handle to mark this decoder object in managed heap to pass
                    // as an object that is processed by OV_CALLBACKS:
                    this.DecoderHandle = GCHandle.Alloc(this);
                    // Failures are unwound in two layers: after the native open succeeds, the
                    // inner catch clears it, and the outer catch then deletes the native structure
                    // and frees the handle before rethrowing.
                    try
                    {
                        // prepare callbacks:
                        Helper.OggVorbisCallbacks callbacks = new Helper.OggVorbisCallbacks();
                        // The delegates are kept in fields so they stay reachable while native
                        // code holds function pointers to them; a collected delegate would leave
                        // those pointers dangling.
                        callbacks.ReadCallback = (this.readCallback =
                            new Helper.ReadFunction(Helper.ReadCallback));
                        callbacks.SeekCallback = (this.seekCallback =
                            new Helper.SeekFunction(Helper.SeekCallback));
                        // No close callback is supplied, so the native side does not close the
                        // stream; the base class disposes it.
                        callbacks.CloseCallback = null;
                        callbacks.TellCallback = (this.tellCallback =
                            new Helper.TellFunction(Helper.TellCallback));

                        // The handle is passed as the opaque data-source pointer that the
                        // callbacks convert back to this decoder. No initial bytes are supplied,
                        // so the native side reads from the stream's start, which the reset above
                        // guarantees.
                        if (Helper.TestCallbacks((IntPtr)this.DecoderHandle,
                            oggVorbisFile, IntPtr.Zero, 0, callbacks) < 0)
                        {
                            throw new InvalidDataException();
                        }

                        try
                        {
                            SoundFormat format = new SoundFormat();

                            //
                            // Test the stream:
                            //
                            if (Helper.TestOpen(oggVorbisFile) < 0)
                                throw new InvalidDataException();

                            //
                            // Then open sound information:
                            //
                            IntPtr oggVorbisInformation;
                            long length;

                            // In the vorbisfile API a link index of -1 selects the current logical
                            // bitstream.
                            if ((oggVorbisInformation =
                                Helper.Information(oggVorbisFile, -1)) == IntPtr.Zero)
                            {
                                throw new InvalidOperationException();
                            }

                            // Copies the native structure into VorbisInfo, whose field order
                            // mirrors it; only the channel count and the rate are used.
                            Helper.VorbisInfo information = (Helper.VorbisInfo)
                                Marshal.PtrToStructure(oggVorbisInformation, typeof(Helper.VorbisInfo));

                            // The range check keeps the cast to short below from overflowing.
                            if (information.Channels <= 0 || information.Channels > short.MaxValue)
                                throw new InvalidDataException();

                            // fill the sound format:
                            format.Channels = (short)information.Channels;
                            format.SamplesPerSecond = information.Rate;
                            // The sample width is fixed by what Read requests from the native
                            // decoder, not by the source.
                            format.BitsPerSample = BitsPerSample;

                            this.Format = format;

                            // calculate the total length:
                            if ((length = Helper.PCMTotal(oggVorbisFile, -1)) < 0)
                                throw new InvalidOperationException();
                            // ov_pcm_total with -1 sums all logical bitstreams, which gives the
                            // length in frames; a negative result is an error code.
                            this.Length = length;
                        }
                        catch (Exception)
                        {
                            // The structure was opened by this point, so its internal allocations
                            // are cleared before the outer catch deletes it.
                            Helper.Clear(oggVorbisFile);
                            throw;
                        }
                    }
                    catch (Exception)
                    {
                        Helper.DeleteOggVorbisFile(oggVorbisFile);
                        this.DecoderHandle.Free();
                        throw;
                    }

                    // Set only after every native step has succeeded.
                    this.Opened = true;
                }
            }
        }

        /// <exception cref="System.InvalidOperationException">
        /// This decoder is not open.
        /// </exception>
        /// <exception cref="System.ObjectDisposedException">
        /// This decoder has been disposed.
        /// </exception>
        /// <exception cref="System.ArgumentException">
        /// A value that is out of bound is specified.
        /// </exception>
        public override long Position
        {
            get
            {
                if (!this.Opened)
                    throw new InvalidOperationException();
                if (this.Disposed)
                    throw new ObjectDisposedException("this");

                long position;

                lock (this.DecoderLock)
                {
                    // The native tell runs under the lock, so it cannot overlap a decode or seek
                    // on the same native state.
                    position = Helper.PCMTell(this.OggVorbisFile);
                }

                // Negative values are native error codes and are reported as
                // InvalidOperationException.
                if (position < 0)
                    throw new InvalidOperationException();

                return position;
            }
            set
            {
                if (!this.Opened)
                    throw new InvalidOperationException();
                if (this.Disposed)
                    throw new ObjectDisposedException("this");
                // Seeking to Length itself is allowed and leaves Read nothing to return.
                if (value < 0 || value > this.Length)
                    throw new ArgumentOutOfRangeException();

                lock (this.DecoderLock)
                {
                    // ov_pcm_seek positions by sample frame, so value is used without any byte
                    // conversion.
                    if (Helper.PCMSeek(this.OggVorbisFile, value) < 0)
                        throw new InvalidOperationException();
                }
            }
        }

        public override int Read(Array data, int offset, int length)
        {
            // bounds checking:
            if (!this.Opened)
                throw new InvalidOperationException();
            if (Disposed)
                throw new ObjectDisposedException("this");
            if (data == null)
                throw new ArgumentNullException();
            if (offset < 0 || length < 0)
                throw new ArgumentOutOfRangeException();

            short blockAlign = this.Format.BlockAlign;
            // Offset and length are byte counts that must cover whole frames; with a BlockAlign of
            // 4, a 10-byte length is rejected.
            if (offset % blockAlign != 0 || length % blockAlign != 0)
                throw new ArgumentException();
            // The partition must lie within the array, as the native decoder writes all of it.
            if ((long)offset + length > (long)data.Length * Marshal.SizeOf(data.GetType().GetElementType()))
                throw new ArgumentException();

            // clip the length to the remaining sample data:
            length = (int)(((this.Length - this.Position) * blockAlign) < length
                ? ((this.Length - this.Position) * blockAlign) : length);
            // The request has been clipped to the bytes left before Length: 1000 frames, position
            // 990 and a BlockAlign of 4 leave 40 bytes.
            if (length == 0)
                return 0;

            // Pinning keeps the array from moving while native code writes into it through raw
            // addresses.
            GCHandle dataHandle = GCHandle.Alloc(data, GCHandleType.Pinned);

            lock (this.DecoderLock)
            {
                // first read from the Vorbis file:
                IntPtr decoderPtr = this.OggVorbisFile;
                int dataOffset = offset, dataLength = length, dataSize,
                    decoded, bitstream;

                // The element size turns the byte offset into the element index that the address
                // lookup expects.
                dataSize = Marshal.SizeOf(data.GetType().GetElementType());

                while (dataLength > 0)
                {
                    // A byte offset of 8 into a short array is element 4, which is still byte 8.
                    // The arguments request little-endian (0), two-byte (2), signed (1) samples.
                    // The native decoder may return fewer bytes than asked, so the loop continues
                    // until the request is met or the decoder returns 0 at the end of the stream.
                    decoded = Helper.Decode(decoderPtr,
                        Marshal.UnsafeAddrOfPinnedArrayElement(
                        data, dataOffset / dataSize), dataLength, 0, 2, 1, out bitstream);

                    if (decoded < 0)
                    {
                        dataHandle.Free();
                        throw new InvalidOperationException();
                    }
                    if (decoded == 0)
                        break;

                    dataLength -= decoded;
                    dataOffset += decoded;
                }

                // Subtracting the unfilled remainder makes the result count only decoded bytes.
                length -= dataLength;
            }

            dataHandle.Free();
            return length;
        }

        private BinaryReader binaryReader;
        /// <summary>
        /// Pointer to the native decoder structure; it is valid from Open until Dispose and is zero
        /// after disposal.
        /// </summary>
        protected IntPtr OggVorbisFile;
        /// <summary>
        /// Guards the native calls made by Open, Position and Read, since they share one native
        /// decoder state and one stream position.
        /// </summary>
        protected object DecoderLock;
        /// <summary>
        /// Normal handle to this decoder; its IntPtr form is the data-source value the native
        /// callbacks receive.
        /// </summary>
        protected GCHandle DecoderHandle;
        private Helper.ReadFunction readCallback;
        private Helper.SeekFunction seekCallback;
        private Helper.TellFunction tellCallback;

        /// <summary>
        /// Contains all of interface codes to TREMOR to handle Ogg container and Vorbis bitstream.
        /// </summary>
        protected static class Helper
        {
            #region Native Functions

            /// <summary>
            /// The entry points use vorbisfile API names. The callbacks structure is marshalled by
            /// value, with its delegates passed as function pointers.
            /// </summary>
            [DllImport("SDHOggVorbis.dll", EntryPoint = "ov_test_callbacks")]
            public static extern int TestCallbacks(IntPtr dataSource,
                IntPtr oggVorbisFile, IntPtr initial, int initialBytes,
                OggVorbisDecoder.Helper.OggVorbisCallbacks callbacks);

            [DllImport("SDHOggVorbis.dll", EntryPoint = "ov_test_open")]
            public static extern int TestOpen(IntPtr oggVorbisFile);

            [DllImport("SDHOggVorbis.dll", EntryPoint = "ov_clear")]
            public static extern int Clear(IntPtr oggVorbisFile);

            [DllImport("SDHOggVorbis.dll", EntryPoint = "ov_pcm_total")]
            public static extern long PCMTotal(IntPtr oggVorbisFile, int bitStream);

            [DllImport("SDHOggVorbis.dll", EntryPoint = "ov_pcm_tell")]
            public static extern long PCMTell(IntPtr oggVorbisFile);

            [DllImport("SDHOggVorbis.dll", EntryPoint = "ov_pcm_seek")]
            public static extern int PCMSeek(IntPtr oggVorbisFile, long position);

            [DllImport("SDHOggVorbis.dll", EntryPoint = "ov_info")]
            public static extern IntPtr Information(IntPtr oggVorbisFile, int bitStream);

            [DllImport("SDHOggVorbis.dll", EntryPoint = "ov_read")]
            public static extern int Decode(IntPtr oggVorbisFile, IntPtr destination,
                int length, int bigEndian, int wordSize, int signed, out int bitStream);

            /// <summary>
            /// Allocates the native structure that every other call takes as its first argument;
            /// DeleteOggVorbisFile frees it.
            /// </summary>
            [DllImport("SDHOggVorbis.dll", EntryPoint = "NewOggVorbisFile")]
            public static extern IntPtr NewOggVorbisFile();

            [DllImport("SDHOggVorbis.dll", EntryPoint = "DeleteOggVorbisFile")]
            public static extern void DeleteOggVorbisFile(IntPtr oggVorbisFile);
            #endregion

            #region Native Callbacks
            public delegate UInt32 ReadFunction(IntPtr destination,
                UInt32 size, UInt32 count, IntPtr dataSource);
            public delegate Int32 SeekFunction(IntPtr dataSource,
                Int64 offset, Int32 whence);
            public delegate Int32 CloseFunction(IntPtr dataSource);
            public delegate Int32 TellFunction(IntPtr dataSource);

            /// <summary>
            /// Records whether the last read callback failed; ReadCallback sets it on every return
            /// path.
            /// </summary>
            [DllImport("SDHOggVorbis.dll", EntryPoint = "SetError")]
            public static extern void SetError(Int32 errorOccurred);

            public static UInt32 ReadCallback(IntPtr destination,
                UInt32 size, UInt32 count, IntPtr dataSource)
            {
                Byte[] result = null;

                // 0xffffffff is value to indicate error in TREMOR library,
                // size * count up to 0xffffffff can return 0xffffffff to the caller.
                // So this function first checks if size * count is large enough to be OV_EREAD.
                if ((UInt64)size * count > Int32.MaxValue)
                {
                    SetError(1);
                    return 0;
                }

                try
                {
                    // Converts the data-source pointer back into the GCHandle allocated in Open
                    // and takes its target.
                    OggVorbisDecoder srcDecoder = (OggVorbisDecoder)
                        ((GCHandle)dataSource).Target;
                    // ReadBytes returns fewer bytes than asked only at the end of the stream, so a
                    // 0 here signals end of file to the native side.
                    result = srcDecoder.binaryReader.ReadBytes((int)(size * count));

                    if (result.Length != 0)
                        Marshal.Copy(result, 0, destination, result.Length);
                }
                catch (Exception)
                {
                    SetError(1);
                    return 0;
                }

                SetError(0);
                // Returns a byte count rather than an item count; the two are equal when size is
                // 1.
                return (UInt32)result.Length;
            }

            public static Int32 SeekCallback(IntPtr dataSource, Int64 offset, Int32 whence)
            {
                // obtain the decoder object:
                OggVorbisDecoder srcDecoder = (OggVorbisDecoder)((GCHandle)dataSource).Target;
                Stream stream = srcDecoder.BaseStream;

                // perform seek:
                try
                {
                    // whence follows the C stdio convention; for example, with a 1000-byte stream,
                    // whence 2 and offset -10 move the stream to byte 990.
                    switch (whence)
                    {
                        case 0: // SEEK_SET
                            stream.Position = offset;
                            break;
                        case 1: // SEEK_CUR
                            stream.Position += offset;
                            break;
                        case 2: // SEEK_END
                            stream.Position = stream.Length + offset;
                            break;
                        default:
                            // An unknown origin fails with -1 without moving the stream.
                            return -1;
                    }
                }
                catch (Exception)
                {
                    // Any stream exception, such as one from an out-of-range position, becomes the
                    // -1 failure code instead of escaping into native code.
                    return -1;
                }

                return 0;
            }

            public static Int32 TellCallback(IntPtr dataSource)
            {
                // obtain the decoder object:
                OggVorbisDecoder srcDecoder = (OggVorbisDecoder)((GCHandle)dataSource).Target;
                Stream stream = srcDecoder.BaseStream;

                // tell the position:
                Int64 position = 0;

                try
                {
                    position = stream.Position;

                    // The callback returns a 32-bit value, so positions past int.MaxValue are
                    // reported as failure rather than truncated.
                    if (position > int.MaxValue)
                        return -1;
                }
                catch (Exception)
                {
                    return -1;
                }

                return (Int32)position;
            }
            #endregion

            #region Structures and Enumerations
            /// <summary>
            /// The field order must match the native callbacks structure: read, seek, close, tell.
            /// </summary>
            public struct OggVorbisCallbacks
            {
                public Helper.ReadFunction  ReadCallback;
                public Helper.SeekFunction  SeekCallback;
                public Helper.CloseFunction CloseCallback;
                public Helper.TellFunction  TellCallback;
            }

            /// <summary>
            /// Mirrors the native vorbis_info layout field for field so that PtrToStructure can
            /// copy it; Rate is 32 bits here.
            /// </summary>
            public struct VorbisInfo
            {
                public Int32 Version;
                public Int32 Channels;
                public Int32 Rate;

                public Int32 BitrateUpper;
                public Int32 BitrateNominal;
                public Int32 BitrateLower;
                public Int32 BitrateWindow;

                /// <summary>
                /// Opaque native pointer that this code never dereferences.
                /// </summary>
                public IntPtr CodecSetup;
            }
            #endregion
        }
    }
}
