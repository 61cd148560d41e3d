/*
 * Base class for a playable sound that owns a list of bound decoders and disposes them along with
 * itself. Bind adds a decoder only once, Format reports the format of the first bound decoder, and
 * Decoders exposes the list read-only. Playback state, position, volume, panning and speed are
 * left to subclasses. Subclasses raise EndOfPart through OnEndOfPart.
 */
using System;
using System.Collections.Generic;

namespace SounDecoder.Sounds
{
	/// <summary>
	/// Representa uma fonte de som que pode ser executada.
	/// </summary>
	public abstract class Sound : IDisposable
	{
		/// <summary>
		/// The owned decoders. This is set to null on disposal, so members check Disposed before
		/// using it.
		/// </summary>
		private List<SoundDecoder> decoders;

		/// <summary>
		/// Inicializa uma nova instância da classe <see cref="Sound"/>.
		/// </summary>
		protected Sound()
		{
			Disposed = false;
			decoders = new List<SoundDecoder>();
		}

		/// <summary>
		/// Finalizer path: the bound decoders, being managed objects, are left to their own
		/// finalization.
		/// </summary>
		~Sound()
		{
			Dispose(false);
		}

		/// <summary>
		/// Obtém um valor que indica se este objeto foi liberado.
		/// </summary>
		/// <returns>
		/// <c>true</c> se o objeto foi descartado, senão <c>false</c>.
		/// </returns>
		public bool Disposed { get; private set; }

		/// <summary>
		/// Libera todos os recursos utilizados por este objeto <see cref="Sound"/>.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Libera os recursos não gerenciados utilizados por este objeto <see cref="Sound"/> e opcionalmente libera os recursos gerenciados.
		/// </summary>
		/// <param name="disposing">
		/// true para liberar os recursos gerenciados e não gerenciados; false para liberar somente os recursos não gerenciados.
		/// </param>
		protected virtual void Dispose(bool disposing)
		{
			if (Disposed)
			{
				return;
			}
			// Disposing a sound disposes every decoder bound to it. A decoder bound to two sounds
			// is disposed by whichever sound is disposed first.
			if (disposing)
			{
				foreach (var item in decoders)
				{
					item.Dispose();
				}
				decoders.Clear();
			}
			decoders = null;
			Disposed = true;
		}

		/// <summary>
		/// Obtém a lista de decodificadores desta fonte de som.
		/// </summary>
		/// <returns>
		/// Uma lista somente para leitura e que pode ser enumerada.
		/// </returns>
		/// <exception cref="ObjectDisposedException">O objeto atual foi liberado.</exception>
		public IList<SoundDecoder> Decoders
		{
			get
			{
				if (Disposed)
				{
					throw new ObjectDisposedException("this");
				}
				// AsReadOnly wraps the live list, so decoders bound later appear in an earlier
				// returned view, but callers cannot change it.
				return decoders.AsReadOnly();
			}
		}

		/// <summary>
		/// Associa o formato de áudio especificado à esta fonte de som.
		/// </summary>
		/// <param name="decoder">O formato de áudio.</param>
		/// <exception cref="ObjectDisposedException">O objeto atual foi liberado.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="decoder"/> é <c>null</c>.</exception>
		public void Bind(SoundDecoder decoder)
		{
			// Null is checked before disposal, so a null argument throws ArgumentNullException
			// even on a disposed sound.
			if (decoder == null)
			{
				throw new ArgumentNullException();
			}
			if (Disposed)
			{
				throw new ObjectDisposedException("this");
			}
			// A decoder the list already contains is not added again.
			if (!decoders.Contains(decoder))
			{
				decoders.Add(decoder);
			}
		}

		/// <summary>
		/// Obtém o formato de áudio atual desta fonte de som.
		/// </summary>
		/// <returns>
		/// O formato de áudio atual desta fonte de som.
		/// </returns>
		/// <exception cref="InvalidOperationException">Não há nenhum formato de áudio associado.</exception>
		/// <exception cref="ObjectDisposedException">O objeto atual foi liberado.</exception>
		public SoundFormat Format
		{
			get
			{
				if (Disposed)
				{
					throw new ObjectDisposedException("this");
				}
				// Only the first bound decoder decides the format; later decoders are not compared
				// with it.
				if (decoders.Count == 0)
				{
					throw new InvalidOperationException();
				}
				return decoders[0].Format;
			}
		}

		/// <summary>
		/// Ocorre quando uma parte desta fonte de som termina.
		/// </summary>
		protected internal event EndOfPartEventHandler EndOfPart;

		/// <summary>
		/// Chama o delegado de evento <see cref="EndOfPart"/>.
		/// </summary>
		/// <param name="e">Um objeto que contém os dados do evento.</param>
		protected void OnEndOfPart(EndOfPartEventArgs e)
		{
			// The null-conditional call makes raising the event with no subscribers do nothing.
			EndOfPart?.Invoke(this, e);
		}

		/// <summary>
		/// Obtém ou define um valor que informa se esta fonte de som deve terminar a sua execução no final da stream.
		/// </summary>
		/// <value><c>true</c> caso este som nunca acabe de executar, em vez disso ficando em loop, senão <c>false</c>.</value>
		/// <returns>
		/// <c>true</c> caso esta fonte de som tenha de repetir sua execução até que <see cref="Stop"/> seja chamado, senão <c>false</c>.
		/// </returns>
		public virtual bool Looping { get; set; }

		/// <summary>
		/// Obtém ou define a posição da execução.
		/// </summary>
		/// <exception cref="ObjectDisposedException">O objeto atual foi liberado.</exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// A propriedade está sendo definida para um valor maior
		/// que o comprimento do som também dada em bytes.
		/// </exception>
		public abstract long Position { get; set; }

		/// <summary>
		/// Obtém um valor que informa se esta fonte de som está tocando.
		/// </summary>
		/// <returns>
		/// <c>true</c> se esta fonte de som está sendo ouvida, senão <c>false</c>.
		/// </returns>
		/// <exception cref="ObjectDisposedException">O objeto atual foi liberado.</exception>
		public abstract bool Playing { get; }

		/// <summary>
		/// Inicializa a execução desta fonte de som.
		/// </summary>
		/// <exception cref="ObjectDisposedException">O objeto atual foi liberado.</exception>
		/// <exception cref="InvalidOperationException">Os dados da stream desta fonte de áudio foram corrompidos.</exception>
		public abstract void Play();

		/// <summary>
		/// Termina a execução desta fonte de som.
		/// </summary>
		/// <exception cref="ObjectDisposedException">O objeto atual foi liberado.</exception>
		public abstract void Stop();

		/// <summary>
		/// Obtém ou define o volume desta fonte de som.
		/// </summary>
		/// <exception cref="ObjectDisposedException">O objeto atual foi liberado.</exception>
		public abstract double Volume { get; set; }

		/// <summary>
		/// Obtém o maior volume possível desta fonte de som.
		/// </summary>
		/// <exception cref="ObjectDisposedException">O objeto atual foi liberado.</exception>
		public abstract double MaxVolume { get; }

		/// <summary>
		/// Obtém ou define a posição da realocação de canal em três dimensões.
		/// </summary>
		/// <exception cref="ObjectDisposedException">O objeto atual foi liberado.</exception>
		public abstract double Pan { get; set; }

		/// <summary>
		/// Obtém ou define a velocidade de reprodução do som.
		/// </summary>
		/// <exception cref="ObjectDisposedException">O objeto atual foi liberado.</exception>
		public abstract double Speed { get; set; }

		/// <summary>
		/// Obtém a menor velocidade possível desta fonte de som.
		/// </summary>
		/// <exception cref="ObjectDisposedException">O objeto atual foi liberado.</exception>
		public abstract double MinSpeed { get; }

		/// <summary>
		/// Obtém a maior velocidade possível desta fonte de som.
		/// </summary>
		/// <exception cref="ObjectDisposedException">O objeto atual foi liberado.</exception>
		public abstract double MaxSpeed { get; }
	}
}
