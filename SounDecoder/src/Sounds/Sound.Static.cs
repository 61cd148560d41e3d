/*
 * Base for sounds that are fully decoded up front and held as a single part, which is bound to the
 * sound at construction. Subclasses supply playback and cloning.
 */
using System;

namespace SounDecoder.Sounds
{
	/// <summary>
	/// Estende a classe base abstrata <see cref="Sound"/>.
	/// Esta classe possibilita a execução de som estático, decodificado em sua totalidade desde o início.
	/// </summary>
	public abstract class StaticSound : Sound
	{
		/// <summary>
		/// Obtém a parte deste som atualmente carregada em memória.
		/// </summary>
		/// <returns>
		/// A parte deste som atualmente carregada em memória.
		/// </returns>
		public SoundPart Part { get; protected set; }

		/// <summary>
		/// Inicializa uma nova instância da classe <see cref="StaticSound"/>.
		/// </summary>
		/// <param name="decoder">O decodificador do som.</param>
		protected StaticSound(SoundDecoder decoder) : this(new SoundPart(decoder))
		{
		}

		/// <summary>
		/// Inicializa uma nova instância da classe <see cref="StaticSound"/>.
		/// </summary>
		/// <param name="part">A parte deste som.</param>
		/// <exception cref="ArgumentNullException"><paramref name="part"/> é <c>null</c>.</exception>
		protected StaticSound(SoundPart part)
		{
			// The decoder overload wraps its decoder in a new part and ends up here, so a null
			// part is rejected before Part is set or bound.
			if (part == null)
			{
				throw new ArgumentNullException();
			}
			Part = part;
			part.Bind(this);
		}

		/// <summary>
		/// Cria uma clonagem deste som estático.
		/// </summary>
		/// <returns>Uma clonagem deste som estático.</returns>
		public abstract StaticSound Clone();
	}
}
