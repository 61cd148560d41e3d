/*
 * Reuses the FLAC decoder but opens the stream through the Ogg initializer with the same set of
 * callbacks.
 */
using System;

namespace SounDecoder
{
	public class OggFlacDecoder : FlacDecoder
    {
		/// <summary>
		/// Initializes a new instance of the <see cref="OggFlacDecoder"/> class.
		/// </summary>
		/// <param name="source">The sound stream.</param>
		public OggFlacDecoder(System.IO.Stream source) : base(source)
		{
		}
		/// <summary>
		/// Each callback is stored in its member before it is passed on, so the instance keeps a
		/// reference to every delegate the native decoder receives.
		/// </summary>
		protected override Helper.StreamDecoderInitStatus InitializeStream(IntPtr decoder, IntPtr clientData)
		{
			return Helper.InitializeOggStream(decoder,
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
