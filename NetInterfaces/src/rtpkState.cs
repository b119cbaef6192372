namespace NetInterfaces
{
	#region Types для отображения статуса RTPK

	/// <summary>
	/// Типы состояний точек обработанных RTPk.
	/// </summary>
	public enum RtpkState
	{
		/// <summary>
		/// Расчет не проводился.
		/// </summary>
		None,
		/// <summary>
		/// Идет расчет.
		/// </summary>
		Processing,
		/// <summary>
		/// Ошибка расчета.
		/// </summary>
		Error,
		/// <summary>
		/// Расчет окончен с кодом 0 и статусом OK.
		/// </summary>
		Full,
		/// <summary>
		/// Расчет окончен с кодом 0 и статусом NOK.
		/// </summary>
		Light,
		/// <summary>
		/// Расчет окончен с кодом 0 и статусом OK NPA.
		/// </summary>
		Npa,
		/// <summary>
		/// Расчет окончен с кодом 0 и статусом NOK NPA.
		/// </summary>
		NpaError,
		/// <summary>
		/// Точка исключена из расчета.
		/// </summary>
		Excluded,
		/// <summary>
		/// Задание ждет очереди.
		/// </summary>
		Queued,
		/// <summary>
		/// Файл задан, расчет можно начать.
		/// </summary>
		Ready
	}
	#endregion
}
