/*
 * Describes a raw audio format by channels, sample rate and bits per sample, and derives block
 * size and byte rate from them. For example, 2 channels at 16 bits give a BlockAlign of 4, and at
 * 44,100 samples per second that is 176,400 bytes per second. Integer division truncates, so 1
 * channel at 12 bits gives a BlockAlign of 1.
 */
using System;

namespace SounDecoder
{
    /// <summary>
    /// Contém o formato de áudio.
    /// </summary>
    public struct SoundFormat : IEquatable<SoundFormat>
	{
		/// <summary>
		/// Obtém ou define o número de canais de áudio.
		/// </summary>
		/// <returns/>
		public short Channels { get; set; }

		/// <summary>
		/// Obtém ou define a frequência de amostragem.
		/// </summary>
		/// <returns/>
		public int SamplesPerSecond { get; set; }

		/// <summary>
		/// Obtém a taxa de bytes média requisitada ao codificador de áudio para consumo.
		/// </summary>
		/// <returns/>
		public int BytesPerSecond => BlockAlign * SamplesPerSecond;

		/// <summary>
		/// Obtém o alinhamento de bloco do formato em bytes.
		/// </summary>
		/// <returns/>
		public short BlockAlign => (short)(Channels * BitsPerSample / 8);

		/// <summary>
		/// Obtém ou define o número de bits por amostras.
		/// </summary>
		/// <returns/>
		public short BitsPerSample { get; set; }

		/// <summary>
		/// Compara a igualação entre dois objetos <see cref="SoundFormat"/>.
		/// </summary>
		/// <returns>
		/// A igualação entre dois objetos <see cref="SoundFormat"/>.
		/// </returns>
		/// <param name="u">O primeiro objeto.</param><param name="v">O segundo objeto.</param>
		public static bool operator ==(SoundFormat u, SoundFormat v)
		{
			// Both == and != defer to Equals, so they compare only channels, rate and bits.
			return u.Equals(v);
		}

		/// <summary>
		/// Compara a igualação entre dois objetos <see cref="SoundFormat"/>.
		/// </summary>
		/// <returns>
		/// A igualação entre dois objetos <see cref="SoundFormat"/>.
		/// </returns>
		/// <param name="u">O primeiro objeto.</param><param name="v">O segundo objeto.</param>
		public static bool operator !=(SoundFormat u, SoundFormat v)
		{
			return !u.Equals(v);
		}

		/// <summary>
		/// Indica se o valor atual é igual a outro valor.
		/// </summary>
		/// <param name="other">O objeto a ser comparado.</param>
		public bool Equals(SoundFormat other)
		{
			// BlockAlign and BytesPerSecond are derived from these three values, so they need no
			// comparison of their own.
			return Channels == other.Channels &&
				SamplesPerSecond == other.SamplesPerSecond &&
				BitsPerSample == other.BitsPerSample;
		}

		/// <summary>
		/// Indica se esta instância é igual a outro objeto.
		/// </summary>
		/// <param name="obj">O objeto a ser comparado.</param>
		public override bool Equals(object obj)
		{
			return obj is SoundFormat sf && Equals(sf);
		}

		/// <summary>
		/// Retorna o código de hash deste objeto <see cref="SoundFormat"/>.
		/// </summary>
		/// <returns>
		/// Um código de hash de 32 bits que identifica este objeto.
		/// </returns>
		public override int GetHashCode()
		{
			// XOR of the three hashes gives equal formats equal hashes, though different formats
			// can still collide.
			return Channels.GetHashCode() ^
				SamplesPerSecond.GetHashCode() ^
				BitsPerSample.GetHashCode();
		}
	}
}
