/*
 * Decodes an MPEG audio stream by giving the native mpg123 decoder two managed callbacks that read
 * and seek the source stream through this object. Open rewinds the stream and creates a native
 * handle. It then passes a GCHandle to this instance as the file descriptor, so the static
 * callbacks can find the decoder again, and reads the format and length. Position seeks the native
 * handle and Read copies decoded bytes into a pinned array, both under DecoderLock. Read also
 * advances the cached position by whole blocks. Dispose releases the native handle and the
 * GCHandle only if Open succeeded.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace SounDecoder
{
	/// <summary>
	/// Arquivo de som Mpeg-Audio.
	/// </summary>
	public class MpegAudioDecoder : SoundDecoder
	{
		private BinaryReader binaryReader;
		/// <summary>
		/// Current position in blocks, where a block is one sample for every channel. Read and the
		/// Position setter keep it up to date instead of asking the native handle.
		/// </summary>
		private long position;
		protected IntPtr Mpg123Handle;
		protected object DecoderLock;
		/// <summary>
		/// Allocated in Open and passed to the native library as the file descriptor. The callbacks
		/// cast it back to this instance, so it must stay allocated until the native handle is
		/// closed.
		/// </summary>
		protected GCHandle DecoderHandle;
		/// <summary>
		/// These fields keep the delegates given to the native reader reachable for as long as this
		/// decoder is alive.
		/// </summary>
		private Helper.ReadFunction readCallback;
		private Helper.SeekFunction seekCallback;

		/// <summary>
		/// Inicializa uma nova instância da classe <see cref="MpegAudioDecoder"/>.
		/// </summary>
		/// <param name="source">A stream de som.</param>
		/// <exception cref="ArgumentNullException"><paramref name="source"/> é <c>null</c>.</exception>
		/// <exception cref="InvalidDataException"><paramref name="source"/> não permite leitura ou busca.</exception>
		public MpegAudioDecoder(Stream source) : base(source)
		{
			DecoderLock = new object();
			// The native decoder reads and seeks only through the callbacks, so a stream that
			// cannot do both is rejected at construction.
			if (!source.CanRead || !source.CanSeek)
			{
				throw new InvalidDataException();
			}
			binaryReader = new BinaryReader(BaseStream);
			position = 0L;
		}

		/// <summary>
		/// Runs once per application domain: it initializes the native library and registers its
		/// shutdown for process exit.
		/// </summary>
		static MpegAudioDecoder()
		{
			// A missing native library is swallowed here so the type still loads. The failure then
			// shows up at the first native call, which is Helper.New in Open.
			try
			{
				Helper.Initialize();
				AppDomain.CurrentDomain.ProcessExit += CurrentDomain_ProcessExit;
			}
			catch (DllNotFoundException)
			{
			}
		}

		/// <summary>
		/// Libera os recursos não gerenciados utilizados por este objeto <see cref="SoundDecoder"/> e opcionalmente libera os recursos gerenciados.
		/// </summary>
		/// <param name="disposing">
		/// true para liberar os recursos gerenciados e não gerenciados; false para liberar somente os recursos não gerenciados.
		/// </param>
		protected override void Dispose(bool disposing)
		{
			if (Disposed)
			{
				return;
			}
			// Native resources exist only after a successful Open. The handle is closed before it
			// is deleted, and the GCHandle the callbacks depend on is freed last.
			if (Opened)
			{
				Helper.Close(Mpg123Handle);
				Helper.Delete(Mpg123Handle);
				DecoderHandle.Free();
			}
			if (disposing)
			{
				// Closing the reader also closes the base stream it wraps. On the finalizer path,
				// managed objects are left alone.
				binaryReader.Close();
			}
			binaryReader = null;
			Mpg123Handle = IntPtr.Zero;
			DecoderLock = null;
			base.Dispose(disposing);
		}

		private static void CurrentDomain_ProcessExit(object sender, EventArgs e)
		{
			Helper.Exit();
		}

		/// <summary>
		/// Abre este formato de áudio para decodificação.
		/// </summary>
		/// <exception cref="ObjectDisposedException">O objeto atual foi liberado.</exception>
		/// <exception cref="InvalidOperationException">
		/// Não foi possível obter o formato ou o comprimento do áudio.
		/// </exception>
		/// <exception cref="InvalidDataException">
		/// A stream de áudio é incompatível com o formato de áudio.
		/// </exception>
		public override void Open()
		{
			// Dispose clears DecoderLock, so a disposed decoder is refused before the lock.
			if (Disposed)
			{
				throw new ObjectDisposedException("this");
			}
			// The lock means concurrent calls create at most one native handle. A repeated call
			// after success returns at once.
			lock (DecoderLock)
			{
				if (Opened)
				{
					return;
				}
				if (Disposed)
				{
					throw new ObjectDisposedException("this");
				}
				// The native reader starts from wherever the stream currently is, so the stream is
				// rewound first.
				BaseStream.Position = 0L;
				IntPtr newHandle = Helper.New(null, out var _);
				// The handle is stored before the null check, so a failed creation leaves
				// Mpg123Handle at zero.
				Mpg123Handle = newHandle;
				if (newHandle == IntPtr.Zero) {
					throw new InvalidDataException();
				}
				DecoderHandle = GCHandle.Alloc(this);
				try
				{
					var soundFormat = default(SoundFormat);
					readCallback = Helper.ReadCallback;
					seekCallback = Helper.SeekCallback;
					if (Helper.ReplaceReader(newHandle, readCallback, seekCallback) != 0)
					{
						throw new InvalidDataException();
					}
					// The GCHandle value becomes the descriptor that ReadCallback and SeekCallback
					// receive.
					if (Helper.Open(newHandle, (IntPtr)DecoderHandle) != 0)
					{
						throw new InvalidDataException();
					}
					try
					{
						if (Helper.GetFormat(newHandle, out var rate, out var channels, out var encoding) != 0)
						{
							throw new InvalidOperationException();
						}
						soundFormat.Channels = (short)channels;
						soundFormat.SamplesPerSecond = (int)rate;
						// Only two native encoding codes are accepted, mapped to 8 and 16 bits per
						// sample. Any other encoding rejects the stream.
						switch (encoding)
						{
							case 1:
								soundFormat.BitsPerSample = 8;
								break;
							case 0xD0:
								soundFormat.BitsPerSample = 16;
								break;
							default:
								throw new InvalidDataException();
						}
						Format = soundFormat;
						// Scan must succeed before the length is read. Length is assigned before
						// its check, and a negative value fails the open.
						if (Helper.Scan(newHandle) != 0)
						{
							throw new InvalidOperationException();
						}
						long length = Helper.Length(newHandle);
						Length = length;
						if (length < 0)
						{
							throw new InvalidOperationException();
						}
					}
					catch (Exception)
					{
						// Failure cleanup runs in reverse order: this handler closes the opened
						// handle, the outer one deletes it and frees the GCHandle, and each
						// rethrows.
						Helper.Close(newHandle);
						throw;
					}
				}
				catch (Exception)
				{
					Helper.Delete(newHandle);
					DecoderHandle.Free();
					throw;
				}
				// Set only after every step succeeded, so a failed Open leaves the decoder
				// unopened and it can be tried again.
				Opened = true;
			}
		}
		/// <summary>
		/// Obtém ou define a posição atual do decodificador.
		/// </summary>
		/// <returns>
		/// A posição atual do decodificador.
		/// </returns>
		/// <exception cref="InvalidOperationException">O formato de áudio não foi aberto.</exception>
		/// <exception cref="ObjectDisposedException">
		/// O objeto atual foi liberado.
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// O valor está fora do intervalo permitido para a propriedade.
		/// </exception>
		public override long Position
		{
			get
			{
				if (!Opened)
				{
					throw new InvalidOperationException();
				}
				if (Disposed)
				{
					throw new ObjectDisposedException("this");
				}
				return position;
			}
			set
			{
				if (!Opened)
				{
					throw new InvalidOperationException();
				}
				if (Disposed)
				{
					throw new ObjectDisposedException("this");
				}
				// Valid positions run from 0 to Length inclusive, counted in blocks.
				if (value < 0 || value > Length)
				{
					throw new ArgumentOutOfRangeException();
				}
				lock (DecoderLock)
				{
					// The native seek takes an int offset, so larger targets use an absolute seek
					// to int.MaxValue followed by relative steps. For 5,000,000,000 it seeks to
					// 2,147,483,647, steps another 2,147,483,647 to 4,294,967,294, then adds a
					// final 705,032,706.
					if (value <= int.MaxValue)
					{
						if (Helper.Seek(Mpg123Handle, (int)value, 0) < 0)
						{
							throw new InvalidOperationException();
						}
					}
					else
					{
						long sought = int.MaxValue;
						if (Helper.Seek(Mpg123Handle, int.MaxValue, 0) < 0)
						{
							throw new InvalidOperationException();
						}
						while (value - sought > int.MaxValue)
						{
							sought += int.MaxValue;
							if (Helper.Seek(Mpg123Handle, int.MaxValue, 1) < 0)
							{
								throw new InvalidOperationException();
							}
						}
						if (Helper.Seek(Mpg123Handle, (int)(value - sought), 1) < 0)
						{
							throw new InvalidOperationException();
						}
					}
				}
				// Updated only after every seek has succeeded.
				position = value;
			}
		}
		/// <summary>
		/// Faz a leitura da quantidade de bytes determinada pelo parâmetro <paramref name="length"/>
		/// desta stream de som.
		/// Caso não possa fazer esta leitura, fará a máxima possível.
		/// </summary>
		/// <param name="data">
		/// Quando este método retornar, o buffer de dados terá o conteúdo substituído
		/// pelos bytes lidos.
		/// </param>
		/// <param name="offset">A posição de bytes de <paramref name="data"/> para começar a ler.</param>
		/// <param name="length">
		/// A quantidade de bytes a serem lidos.
		/// O deslocamento e o comprimento determinam a partição de destino de <paramref name="data"/>.
		/// </param>
		/// <returns>
		/// A quantidade de bytes lidos. Caso seja 0, o final da stream de áudio foi alcançado.
		/// </returns>
		/// <exception cref="InvalidOperationException">O formato de áudio não foi aberto.</exception>
		/// <exception cref="ObjectDisposedException">
		/// O objeto atual foi liberado.
		/// </exception>
		/// <exception cref="ArgumentNullException">O vetor de dados é <c>null</c>.</exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// O valor de <paramref name="offset"/> ou <paramref name="length"/> é negativo.
		/// </exception>
		/// <exception cref="ArgumentException">
		/// O valor de <paramref name="offset"/> ou <paramref name="length"/> não é um múltiplo de <see cref="SoundFormat.BlockAlign"/> neste formato.
		/// </exception>
		public override int Read(Array data, int offset, int length)
		{
			if (!Opened)
			{
				throw new InvalidOperationException();
			}
			if (Disposed)
			{
				throw new ObjectDisposedException("this");
			}
			if (data == null)
			{
				throw new ArgumentNullException();
			}
			if (offset < 0 || length < 0)
			{
				throw new ArgumentOutOfRangeException();
			}
			// Offset and length are in bytes and must cover whole blocks. With 2 channels at 16
			// bits, BlockAlign is 4, so a length of 6 is rejected.
			short blockAlign = Format.BlockAlign;
			if (offset % blockAlign != 0 || length % blockAlign != 0)
			{
				throw new ArgumentException();
			}
			// The partition must lie within the array, as the native decoder writes all of it.
			if ((long)offset + length > (long)data.Length * Marshal.SizeOf(data.GetType().GetElementType()))
			{
				throw new ArgumentException();
			}
			// Caps the request at the bytes left. With Length 1000, Position 990 and BlockAlign 4,
			// a 100-byte request shrinks to 40.
			long remaining = (Length - Position) * blockAlign;
			if (length > remaining)
			{
				length = (int)remaining;
			}
			if (length == 0)
			{
				return 0;
			}
			// Pinning keeps the array in place while the native decoder writes into it.
			var dataHandle = GCHandle.Alloc(data, GCHandleType.Pinned);
			lock (DecoderLock)
			{
				IntPtr mpg123Handle = Mpg123Handle;
				int dataOffset = offset;
				int dataLength = length;
				// The native call counts in bytes, but UnsafeAddrOfPinnedArrayElement takes an
				// element index, so the byte offset is divided by the element size. A byte offset
				// of 8 into a short array becomes index 4.
				int sizeData = Marshal.SizeOf(data.GetType().GetElementType());
				// Repeats native reads until the request is filled or a read returns no bytes.
				// Done counts as success, so a last partial read is kept.
				while(true)
				{
					Helper.Errors errors = Helper.Read(mpg123Handle, Marshal.UnsafeAddrOfPinnedArrayElement(data, dataOffset/sizeData), dataLength, out IntPtr done);
					int decoded = (int)done;
					if (errors != Helper.Errors.OK && errors != Helper.Errors.Done)
					{
						dataHandle.Free();
						throw new InvalidOperationException();
					}
					if (decoded == 0)
					{
						break;
					}
					dataLength -= decoded;
					dataOffset += decoded;
					if(dataLength <= 0)
					{
						break;
					}
				}
				// Subtracts the unfilled remainder, so length becomes the number of bytes actually
				// written.
				length -= dataLength;
			}
			dataHandle.Free();
			// Position moves in blocks, not bytes: 40 bytes at BlockAlign 4 advance it by 10.
			position += length / blockAlign;
			return length;
		}

		/// <summary>
		/// Contém informações do "auxiliar" que acessa a biblioteca externa Mpg123.
		/// </summary>
		protected static class Helper
		{
			/// <summary>
			/// Os códigos de erro retornados pela biblioteca Mpg123.
			/// </summary>
			public enum Errors
			{
				/// <summary>
				/// Return codes of the native library. Read accepts OK and Done and treats every
				/// other code as failure.
				/// </summary>
				Done = -12,
				NewFormat = -11,
				NeedMore = -10,
				Error = -1,
				OK = 0,
				BadOutformat = 1,
				BadChannel = 2,
				BadRate = 3,
				Error16to8Table = 4,
				BadParameterId = 5,
				BadBuffer = 6,
				OutOfMemory = 7,
				NotInitialized = 8,
				BadDecoder = 9,
				BadHandle = 10,
				NoBuffer = 11,
				BadRva = 12,
				NoGapless = 13,
				NoSpace = 14,
				BadTypes = 15,
				BadBand = 16,
				ErrorNull = 17,
				ErrorReader = 18,
				NoSeekFromEnd = 19,
				BadWhence = 20,
				NoTimeout = 21,
				BadFile = 22,
				NoSeek = 23,
				NoReader = 24,
				BadParameterHandle = 25,
				BadIndexParameter = 26,
				OutOfSynchronization = 27,
				ResynchronizationFailure = 28,
				No8bit = 29,
				BadAlign = 30,
				NullBuffer = 31,
				NoRelativeSeek = 32,
				NullPointer = 33,
				BadKey = 34,
				NoIndex = 35,
				IndexFail = 36,
				BadDecoderSetup = 37,
				MissingFeature = 38
			}

			[DllImport("SDHMPEGAudio.dll", EntryPoint = "mpg123_init")]
			public static extern Errors Initialize();

			[DllImport("SDHMPEGAudio.dll", EntryPoint = "mpg123_exit")]
			public static extern void Exit();

			[DllImport("SDHMPEGAudio.dll", EntryPoint = "mpg123_new")]
			public static extern IntPtr New(string decoder, out Errors error);

			[DllImport("SDHMPEGAudio.dll", EntryPoint = "mpg123_delete")]
			public static extern void Delete(IntPtr handle);

			/// <summary>
			/// Callback shapes the native reader calls with the descriptor given to Open.
			/// </summary>
			public delegate int ReadFunction(IntPtr fileDescriptor, IntPtr destination, uint size);
			public delegate int SeekFunction(IntPtr fileDescriptor, int offset, int whence);

			[DllImport("SDHMPEGAudio.dll", EntryPoint = "mpg123_replace_reader")]
			public static extern Errors ReplaceReader(IntPtr handle, ReadFunction readCallback, SeekFunction seekCallback);

			[DllImport("SDHMPEGAudio.dll", EntryPoint = "mpg123_open_fd")]
			public static extern Errors Open(IntPtr handle, IntPtr fileDescriptor);

			[DllImport("SDHMPEGAudio.dll", EntryPoint = "mpg123_close")]
			public static extern Errors Close(IntPtr handle);

			[DllImport("SDHMPEGAudio.dll", EntryPoint = "mpg123_getformat")]
			public static extern Errors GetFormat(IntPtr handle, out long rate, out int channels, out int encoding);

			[DllImport("SDHMPEGAudio.dll", EntryPoint = "mpg123_scan")]
			public static extern Errors Scan(IntPtr handle);

			[DllImport("SDHMPEGAudio.dll", EntryPoint = "mpg123_length")]
			public static extern int Length(IntPtr handle);

			[DllImport("SDHMPEGAudio.dll", EntryPoint = "mpg123_tell")]
			public static extern int Tell(IntPtr handle);

			[DllImport("SDHMPEGAudio.dll", EntryPoint = "mpg123_seek")]
			public static extern int Seek(IntPtr handle, int offset, int whence);

			[DllImport("SDHMPEGAudio.dll", EntryPoint = "mpg123_read")]
			public static extern Errors Read(IntPtr handle, IntPtr destination, int length, out IntPtr readBytes);

			public static int ReadCallback(IntPtr fileDescriptor, IntPtr destination, uint size)
			{
				byte[] result = null;
				// Returns the bytes copied, 0 at end of stream, or -1 on failure. A size above
				// int.MaxValue cannot be passed to ReadBytes, so it fails at once.
				if (size > int.MaxValue)
				{
					return -1;
				}
				try
				{
					// Recovers the decoder from the GCHandle that Open passed as the descriptor.
					var mpegAudioDecoder = (MpegAudioDecoder)((GCHandle)fileDescriptor).Target;
					result = mpegAudioDecoder.binaryReader.ReadBytes((int)size);
					if (result.Length != 0)
					{
						Marshal.Copy(result, 0, destination, result.Length);
					}
				}
				catch (Exception)
				{
					return -1;
				}
				return result.Length;
			}

			public static int SeekCallback(IntPtr fileDescriptor, int offset, int whence)
			{
				var mpegAudioDecoder = (MpegAudioDecoder)((GCHandle)fileDescriptor).Target;
				var baseStream = mpegAudioDecoder.BaseStream;
				try
				{
					switch (whence)
					{
						case 0:
							baseStream.Position = offset;
							break;
						case 1:
							// The result is returned as an int, so relative and end-relative seeks
							// that would pass int.MaxValue return -1 instead.
							if (baseStream.Position + offset > int.MaxValue)
							{
								return -1;
							}
							baseStream.Position += offset;
							break;
						case 2:
							if (baseStream.Length + offset > int.MaxValue)
							{
								return -1;
							}
							baseStream.Position = baseStream.Length + offset;
							break;
						default:
							return -1;
					}
				}
				catch (Exception)
				{
					return -1;
				}
				// Returns the new absolute position. Any exception from the stream inside the
				// switch maps to -1.
				return (int)baseStream.Position;
			}
		}
	}
}
