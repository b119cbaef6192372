namespace Communication
{
	/// <summary>
	/// Sizes a receiver channel takes: the longest command pack and the receive buffer.
	/// </summary>
	public class ChannelParams
	{
		public int BlockSize { get; set; } = Constants.DefaultBlockSize;
		public int MaxBuffer { get; set; } = Constants.DefaultBlockSize;
	}
}
