using System;
using System.Windows.Forms;
using System.IO;
using OpenTK.Audio;

namespace SWRS_BGM.Audio
{
    /// <summary>
    /// Streams raw 16-bit stereo PCM at 44.1 kHz, so one sample frame is 4 bytes and all positions
    /// are byte offsets into BaseStream.
    /// </summary>
    public class RawStreamingPlayer : StreamingPlayer
    {
        public RawStreamingPlayer(Stream baseStream)
        {
            BaseStream = baseStream;
        }
        
        public Stream BaseStream
        {
            get;
            private set;
        }
        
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
        
        public void SetLoopPositionBySamples(long samples)
        {
            // One frame is 2 channels of 2 bytes each, so 1000 samples give byte offset 4000.
            LoopPosition = samples * 2 * 2;
        }
        
        public void SetLoopPositionBySeconds(double secs)
        {
            // Seconds to bytes: 1.5 s gives 1.5 * 44100 * 4 = 264600; the fraction is truncated.
            LoopPosition = (long)(secs * 44100 * 2 * 2);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            StartPosition = Math.Min(StartPosition, TotalLength);
            // Rounding down to an even offset keeps the loop point on a 16-bit boundary; 4001
            // becomes 4000.
            LoopPosition = Math.Min(LoopPosition / 2 * 2, TotalLength);
            EndPosition = Math.Min(EndPosition, TotalLength);
            Format = new SoundFormat(2, 16, 44100);
            // Playback begins at StartPosition, already clamped so the seek cannot pass the end of
            // the stream.
            BaseStream.Seek(StartPosition, SeekOrigin.Begin);
        }
        const int bufferSize = 65536;
        
        protected override void OnRetrieveBuffer(RetrieveBufferEventArgs e)
        {
            base.OnRetrieveBuffer(e);
            // Past the end with no loop point, returning leaves e.Buffer unset, which ends the
            // stream.
            if (Position >= Length)
            {
                if (HasLoopPosition)
                    BaseStream.Seek(LoopPosition, SeekOrigin.Begin);
                else
                    return;
            }
            
            int pos = 0;
            e.Buffer = new byte[bufferSize];
            // A short read means the end of the data; with looping, reading continues from
            // LoopPosition so every buffer is full.
            while (pos < bufferSize)
            {
                pos += BaseStream.Read(e.Buffer, pos, e.Buffer.Length - pos);
                // This loop checks only the end of the stream, not EndPosition, so a single buffer
                // may read past EndPosition.
                if (pos >= bufferSize)
                    break;
                else if (!HasLoopPosition)
                    break;
                else
                    BaseStream.Seek(LoopPosition, SeekOrigin.Begin);
            }
        }
        
        protected override void OnDisposing(EventArgs e)
        {
            base.OnDisposing(e);
            if (BaseStream != null)
                BaseStream.Dispose();
        }
    }
}
