/*
 * Streams decoded audio to the base StreamingPlayer in fixed 64 KiB chunks, with optional loop and
 * end points. OnLoad picks a decoder for BaseStream, opens it, clamps LoopPosition and EndPosition
 * to the decoded length and publishes the decoder's channels, bit depth and rate as Format. Each
 * OnRetrieveBuffer then reads from the decoder and jumps back to LoopPosition when the end is
 * reached. OnRewind resets to the start and OnDisposing releases the decoder. Positions and
 * lengths are counted in blocks, which is why byte counts are divided or multiplied by BlockAlign.
 */
using System;
using System.Linq;
using SounDecoder;
using System.IO;
using OpenTK.Audio;
using SoundFormat = OpenTK.Audio.SoundFormat;

namespace SWRS_BGM.Audio
{
    /// <summary>
    /// WAVファイルを再生するクラスです。
    /// </summary>
    public class WaveStreamingPlayer : StreamingPlayer
    {
        /// <summary>
        /// Size in bytes of every buffer handed out by OnRetrieveBuffer.
        /// </summary>
        private const int bufferSize = 65536;

        /// <summary>
        /// 入力ストリームを取得します。
        /// </summary>
        public Stream BaseStream { get; private set; }

        /// <summary>
        /// Assigned only in OnLoad, so Position, TotalLength and both SetLoopPosition methods need
        /// the player loaded first.
        /// </summary>
        private SounDecoder.SoundDecoder decoder;

        /// <summary>
        /// 音声のフォーマットを指定します。
        /// </summary>
        public FileFormat FileFormat { get; set; }
        
        /// <summary>
        /// ループ位置が存在するか否かを設定します。
        /// </summary>
        public bool HasLoopPosition { get; set; }

        /// <summary>
        /// 終了位置が存在するか否かを設定します。
        /// </summary>
        public bool HasEndPosition { get; set; }

        /// <summary>
        /// 終了位置を指定します。
        /// </summary>
        public long EndPosition { get; set; }
        
        /// <summary>
        /// ループ位置を指定します。
        /// </summary>
        public long LoopPosition { get; set; }

        /// <summary>
        /// 現在の再生位置を取得します。
        /// </summary>
        public long Position
        {
            get { return decoder.Position; }
        }

        /// <summary>
        /// 繰り返し再生時の終端を取得します。
        /// </summary>
        public long Length
        {
            // Falls back to the whole file when no end point is set, so EndPosition is ignored
            // unless HasEndPosition is true.
            get { return HasEndPosition ? EndPosition : TotalLength; }
        }

        /// <summary>
        /// ファイル全体の長さを返します。
        /// </summary>
        public long TotalLength
        {
            get { return decoder.Length; }
        }

        public WaveStreamingPlayer(Stream baseStream)
        {
            this.BaseStream = baseStream;
        }

        public void SetLoopPositionBySamples(long samples)
        {
            // Goes through seconds, so the sample count is converted with the decoder's own rate
            // before becoming a block position.
            this.SetLoopPositionBySeconds((double)samples / decoder.Format.SamplesPerSecond);
        }

        public void SetLoopPositionBySeconds(double secs)
        {
            // Converts seconds to bytes, then to blocks. For 44100 Hz 16-bit stereo, BlockAlign is
            // 4 and BytesPerSecond is 176400, so 1.5 s gives 264600 bytes and block 66150.
            LoopPosition = (long)(secs * decoder.Format.BytesPerSecond) / decoder.Format.BlockAlign;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            switch (FileFormat)
            {
                case Audio.FileFormat.MpegAudio:
                    decoder = new MpegAudioDecoder(BaseStream);
                    break;
                default:
                    decoder = SounDecoder.SoundDecoder.Identify(BaseStream);
                    break;
            }
            decoder.Open();

            // Clamping keeps both points inside the decoded data, and it must follow Open because
            // TotalLength reads the decoder.
            LoopPosition = Math.Min(LoopPosition, TotalLength);
            EndPosition = Math.Min(EndPosition, TotalLength);
            
            Format = new SoundFormat(decoder.Format.Channels, decoder.Format.BitsPerSample, decoder.Format.SamplesPerSecond);
        }

        protected override void OnRetrieveBuffer(RetrieveBufferEventArgs e)
        {
            base.OnRetrieveBuffer(e);

            // Looping needs something between the loop point and the end.
            bool loops = HasLoopPosition && LoopPosition < Length;
            if (Position >= Length)
            {
                // Without a loop, reaching the end returns before e.Buffer is assigned here.
                if (loops) decoder.Position = LoopPosition;
                else return;
            }

            int total = 0;
            e.Buffer = new byte[bufferSize];
            // Fills the whole buffer even when a read stops short at the end. No read passes
            // Length; each short read rewinds to LoopPosition and continues, so the loop point
            // joins without a gap.
            while (total < bufferSize)
            {
                // The request is capped at the bytes left before Length: with 10 blocks left at
                // BlockAlign 4, at most 40 bytes are asked for even if 65536 are free.
                total += decoder.Read(e.Buffer, total, (int)Math.Min(e.Buffer.Length - total, (Length - Position) * decoder.Format.BlockAlign));
                if (total >= bufferSize) return;
                // Without a loop the buffer is returned after one read, and any bytes after total
                // stay zero from the new array.
                if (!loops) break;
                decoder.Position = LoopPosition;
            }
        }

        protected override void OnRewind(EventArgs e)
        {
            base.OnRewind(e);
            decoder.Position = 0;
        }

        protected override void OnDisposing(EventArgs e)
        {
            base.OnDisposing(e);
            // decoder is still null if OnLoad never ran.
            if (decoder != null) decoder.Dispose();
        }
    }
}
