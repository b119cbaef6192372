/*
 * Holds RINEX conversion flags with a default command line and converter name. CopySettings
 * assigns every property to a fresh instance, so copied values replace that instance's defaults.
 */
namespace NetInterfaces
{
	public class RinexSettings : EditedSettings
	{
		/// <summary>
		/// Хатанака
		/// </summary>
		public bool IsHatanaka { get; set; }

		/// <summary>
		/// Хатанака + Z
		/// </summary>
		public bool IsHatanakaCompress { get; set; }

		public virtual string CommandLine { get; set; } = "-W -E -Q -J";

		/// <summary>
		/// Сжимать Z-Compr
		/// </summary>
		public bool ZCompr { get; set; }

		public virtual string RinexVersion { get; set; }

		public virtual string Convertor { get; set; } = "TELNEREN2RNX.exe";

		public override EditedSettings CopySettings()
		{
			return CopySettingProperties(new RinexSettings()) as RinexSettings;

		}

	}
}
