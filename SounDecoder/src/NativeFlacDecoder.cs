/*
 * The plain (non-Ogg) FLAC variant: opens the stream through libFLAC's native initializer.
 */
using System;

namespace SounDecoder
{
    public class NativeFlacDecoder : FlacDecoder
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NativeFlacDecoder"/> class.
        /// </summary>
        /// <param name="source">The sound stream.</param>
        public NativeFlacDecoder(System.IO.Stream source) : base(source)
        {
        }

        protected override Helper.StreamDecoderInitStatus InitializeStream(IntPtr decoder, IntPtr clientData)
        {
            return Helper.InitializeStream(decoder,
                ReadCallback = Helper.ReadCallback,
                SeekCallback = Helper.SeekCallback,
                TellCallback = Helper.TellCallback,
                LengthCallback = Helper.LengthCallback,
                EofCallback = Helper.EofCallback,
                WriteCallback = Helper.WriteCallback,
                MetadataCallback = Helper.MetadataCallback,
                ErrorCallback = Helper.ErrorCallback,
                clientData);
        }
    }
}
