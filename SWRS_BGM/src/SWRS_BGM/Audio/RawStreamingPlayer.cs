/*
 * Streams raw PCM bytes from a Stream into the StreamingPlayer base, with an optional start
 * offset, end cutoff and loop point, all counted in bytes. OnLoad clamps those offsets to the
 * stream length, sets a fixed 2/16/44100 format and seeks to the start. OnRetrieveBuffer then
 * hands out 64 KiB buffers on demand, jumping back to the loop point at the end. OnRewind returns
 * to StartPosition, and OnDisposing disposes the stream. The offsets are clamped only in OnLoad,
 * so they should be set before it runs.
 */
using System;
using System.Windows.Forms;
using System.IO;
using OpenTK.Audio;

namespace SWRS_BGM.Audio
{
    public class RawStreamingPlayer : StreamingPlayer
    {
        /// <summary>
        /// The player takes over baseStream, which OnDisposing disposes along with it.
        /// </summary>
        public RawStreamingPlayer(Stream baseStream)
        {
            BaseStream = baseStream;
        }
        
        public Stream BaseStream
        {
            get;
            private set;
        }
        
        /// <summary>
        /// Byte offset where playback begins; OnRewind also seeks back here.
        /// </summary>
        public long StartPosition
        {
            get;
            set;
        }
        
        public bool HasLoopPosition
        {
            get;
            set;
        }
        
        public bool HasEndPosition
        {
            get;
            set;
        }
        
        /// <summary>
        /// Byte offset of the cutoff; Length uses it only while HasEndPosition is true.
        /// </summary>
        public long EndPosition
        {
            get;
            set;
        }
        
        public long LoopPosition
        {
            get;
            set;
        }

        public long Position
        {
            get
            {
                return BaseStream.Position;
            }
        }
        
        /// <summary>
        /// Bytes that may be played: the cutoff when one is set, otherwise the whole stream.
        /// </summary>
        public long Length
        {
            get
            {
                if (HasEndPosition)
                    return EndPosition;
                else
                    return TotalLength;
            }
        }
        
        public long TotalLength
        {
            get
            {
                return BaseStream.Length;
            }
        }
        
        /// <summary>
        /// Each sample frame takes four bytes (two channels of two bytes), so 1000 samples gives
        /// offset 4000. HasLoopPosition is left unchanged.
        /// </summary>
        public void SetLoopPositionBySamples(long samples)
        {
            LoopPosition = samples * 2 * 2;
        }
        
        public void SetLoopPositionBySeconds(double secs)
        {
            // 1.5 seconds gives 1.5 * 44100 * 4 = 264600 bytes; the cast drops any fraction.
            LoopPosition = (long)(secs * 44100 * 2 * 2);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            StartPosition = Math.Min(StartPosition, TotalLength);
            // Rounding down to a whole 4-byte frame keeps the loop point on a left-channel sample;
            // 4002 becomes 4000.
            LoopPosition = Math.Min(LoopPosition / 4 * 4, TotalLength);
            EndPosition = Math.Min(EndPosition, TotalLength);
            Format = new SoundFormat(2, 16, 44100);
            BaseStream.Seek(StartPosition, SeekOrigin.Begin);
        }
        /// <summary>
        /// Size of every buffer handed out, 16384 four-byte frames.
        /// </summary>
        const int bufferSize = 65536;
        
        protected override void OnRetrieveBuffer(RetrieveBufferEventArgs e)
        {
            base.OnRetrieveBuffer(e);
            // Looping needs something between the loop point and the end.
            bool loops = HasLoopPosition && LoopPosition < Length;
            // Past the end without looping, returning leaves e.Buffer unset, which ends the stream.
            if (Position >= Length)
            {
                if (loops)
                    BaseStream.Seek(LoopPosition, SeekOrigin.Begin);
                else
                    return;
            }
            
            // Bytes already written into e.Buffer.
            int pos = 0;
            e.Buffer = new byte[bufferSize];
            // No read passes Length; with looping, reading continues from LoopPosition so every
            // buffer is full.
            while (pos < bufferSize)
            {
                // At Length the requested count is zero, so the read adds nothing. Example with
                // LoopPosition 0 and Length 100000: the first buffer reads 65536 bytes, and the
                // second reads 34464, seeks to 0, then reads 31072.
                pos += BaseStream.Read(e.Buffer, pos, (int)Math.Min(e.Buffer.Length - pos, Length - Position));
                if (pos >= bufferSize)
                    break;
                else if (!loops)
                    break;
                else
                    BaseStream.Seek(LoopPosition, SeekOrigin.Begin);
            }
        }
        
        protected override void OnRewind(EventArgs e)
        {
            base.OnRewind(e);
            // A rewind goes to the start offset, not the loop point.
            BaseStream.Seek(StartPosition, SeekOrigin.Begin);
        }

        protected override void OnDisposing(EventArgs e)
        {
            base.OnDisposing(e);
            if (BaseStream != null)
                BaseStream.Dispose();
        }
    }
}
