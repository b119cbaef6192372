namespace NetInterfaces
{
	/// <summary>
	/// Опции, принимающие массив значений типа string.
	/// </summary>
	public class StringOptionArgument : EditedSettings
	{
		/// <summary>
		/// Значение опции типа string.
		/// </summary>
		public string[] Values { get; set; }

		public bool IsEnabled { get; set; }

		public override EditedSettings CopySettings()
		{
			// The copy needs a preallocated array of 2, so the source must hold 2 elements. A null
			// source leaves the copy with two null strings.
			return CopySettingProperties(new StringOptionArgument {Values = new string[2]}) as StringOptionArgument;
		}
	}
}
