namespace Communication.Radio
{
	/// <summary>
	/// Snapshot of a modem's Bluetooth module: on/off status, master or slave mode, address and
	/// connection state.
	/// </summary>
	public class BtInfo
	{
		#region Свойства
		/// <summary>
		/// Состояние модуля.
		/// </summary>
		public BtStatus Status { get; set; }

		/// <summary>
		/// Режим работы модуля.
		/// </summary>
		public BtMode Mode { get; set; }

		/// <summary>
		/// Адрес модуля.
		/// </summary>
		public string Address { get; set; }
		
		/// <summary>
		/// Состояние соединения.
		/// </summary>
		public BtState State { get; set; }

		#endregion
	}
}
