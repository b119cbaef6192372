/*
 * Loads the modem catalogue from a JSON file on first use and looks up entries by numeric ID.
 * Modems reads Resources/modems.json beside the executing assembly once and caches the list
 * statically. Each lookup filters that shared list and returns the first match's UUID, or an empty
 * string when nothing matches.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Utilities;

namespace Communication.Radio
{
	public class ModemDescription
	{
		#region Поля

		/// <summary>
		/// Captures the text before the parentheses, the text inside them, an 8-4-4-4-12 hex UUID,
		/// and the first number after ID=. Later comma-separated numbers share one group, which
		/// keeps only the last of them.
		/// </summary>
		public static Regex Regex = new Regex(@"(.+)\((.+)\)\s*UUID:\s*([A-Fa-f0-9]{8}(?:-[A-Fa-f0-9]{4}){3}-[A-Fa-f0-9]{12})\s*ID=(\d+)(,*\s*\d+)*");

		private static List<ModemDescription> _modems;
		
		#endregion

		#region Свойства

		public string Type { get; set; }
		public string Model { get; set; }
		public string Uuid { get; set; }
		public List<uint> Ids { get; set; }
		public string Receiver { get; set; }

		public bool Ext
		{
			get { return !string.IsNullOrEmpty(Type) && Type.Contains("Ext"); }
		}

		public bool IsMsu
		{
			get { return !string.IsNullOrEmpty(Type) && Type.Contains("MCU"); }
		}

		public static List<ModemDescription> Modems
		{
			get
			{
				if (_modems != null)
					return _modems;
				var appPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				if (appPath != null)
				{
					_modems = GetModemsFromJson(Path.Combine(appPath, "Resources", "modems.json"));
				}
				return _modems;
			}
		}
		#endregion

		public static List<ModemDescription> GetModemsFromJson(string path)
		{
			return path == null ? null : ConvertUtils.JsonDeserializeFromFile(typeof(List<ModemDescription>), path) as List<ModemDescription>;
		}

		public static string GetModemUuid(uint id, bool isMsu)
		{
			// File order decides the winner when several entries share an ID.
			foreach (var modem in Modems.Where(modem => modem.IsMsu == isMsu && modem.Ids.Contains(id)))
			{
				return modem.Uuid;
			}
			return string.Empty;
		}

		public static string GetModemUuid(uint id, bool isMsu, string type)
		{
			// The type match is a case-sensitive substring test.
			foreach (var modem in Modems.Where(modem => modem.IsMsu == isMsu && modem.Ids.Contains(id) && modem.Type.Contains(type)))
			{
				return modem.Uuid;
			}
			return string.Empty;
		}

		public static bool GetModemMcu(uint id)
		{
			return Modems.Any(modem => modem.IsMsu && modem.Ids.Contains(id));
		}

		public static string GetModemUuidForReceiver(uint id, string model)
		{
			// The receiver comparison ignores case, and entries without a receiver are skipped.
			foreach (var modem in Modems.Where(modem => !string.IsNullOrEmpty(modem.Receiver) && modem.Receiver.ToLower() == model.ToLower()
				&& modem.Ids.Contains(id)))
			{
				return modem.Uuid;
			}
			return string.Empty;
		}
	}
}
