namespace SounDecoder.Sounds
{
	/// <summary>
	/// Responsável por lidar com os eventos chamados por <see cref="Sound"/> para chamar suas partes.
	/// </summary>
	/// <param name="sender">A fonte do evento.</param>
	/// <param name="e">O objeto que contém os dados do evento.</param>
	public delegate void EndOfPartEventHandler(object sender, EndOfPartEventArgs e);
}
