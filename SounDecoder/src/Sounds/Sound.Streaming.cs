/*
 * Base for sounds played in parts. It records the first part and binds that part to itself at
 * construction. Tracking of the part currently loaded is left to subclasses.
 */
using System;

namespace SounDecoder.Sounds
{
	/// <summary>
	/// Estende a classe base abstrata <see cref="Sound"/>.
	/// Esta classe possibilita a execução de som em stream.
	/// </summary>
	public abstract class StreamingSound : Sound
	{
		/// <summary>
		/// Obtém a primeira parte do som em stream.
		/// </summary>
		/// <returns>
		/// A primeira parte do som em stream.
		/// </returns>
		public SoundPart FirstPart { get; protected set; }

		/// <summary>
		/// Obtém a parte deste som atualmente carregada em memória.
		/// </summary>
		/// <returns>
		/// A parte deste som atualmente carregada em memória.
		/// </returns>
		public abstract SoundPart CurrentPart { get; protected set; }

		/// <summary>
		/// Inicializa uma nova instância da classe <see cref="StreamingSound"/>.
		/// Esta instância corresponde à primeira parte do som.
		/// </summary>
		/// <param name="decoder">O decodificador do som.</param>
		protected StreamingSound(SoundDecoder decoder) : this(new SoundPart(decoder))
		{
		}

		/// <summary>
		/// Inicializa uma nova instância da classe <see cref="StreamingSound"/>.
		/// </summary>
		/// <param name="firstPart">A primeira parte deste som.</param>
		/// <exception cref="ArgumentNullException"><paramref name="firstPart"/> é <c>null</c>.</exception>
		protected StreamingSound(SoundPart firstPart)
		{
			// The decoder overload wraps its decoder in a new part and ends up here, so a null
			// part throws before anything is stored or bound.
			if (firstPart == null)
			{
				throw new ArgumentNullException();
			}
			FirstPart = firstPart;
			firstPart.Bind(this);
		}
	}
}
