/*
 * Holds a modem's identity and version strings and derives display labels from them. Name falls
 * back to Type when it is unset, so DefaultName and ToString show the configured type if no name
 * was given.
 */
using System;
using System.Globalization;
using LocalResources.Properties;
using Utilities;

namespace Communication.Radio
{
	public class ModemStaticInfo
	{
		#region Свойства

		public string Name { get
		{
			if (!string.IsNullOrEmpty(_name))
				return _name;
			return Type;
		} set { _name = value; } }

		public UUID Uuid { get; set; }

		public string ProductID { get; set; } // id модема считанный с модема

		public string SerialNum { get; set; } // серийный номер модема считанный с модема

		public string HardwareVer { get; set; }

		public string HardwareVerRf { get; set; }

		public string SoftwareVer { get; set; }

		public string BootLoaderVer { get; set; }

		public string Type { get; set; } // id модема считанный из файла конфигурации

		public string InnerMcuVer { get; set; }

		public string BaudRate { get; set; }

		private string _name;

		/// <summary>
		/// Invariant culture keeps this key stable. A missing part leaves its side empty, e.g.
		/// "_123".
		/// </summary>
		public string Id { get { return String.Format(CultureInfo.InvariantCulture, "{0}_{1}", ProductID, SerialNum); } }

		/// <summary>
		/// Uses only the first word of Name: Name "HPT404BT JL" with SerialNum "123" gives
		/// "HPT404BT - 123".
		/// </summary>
		public string DefaultName
		{
			get
			{
				if (string.IsNullOrEmpty(Name) && string.IsNullOrEmpty(SerialNum))
					return Resources.ModemString;
				if (string.IsNullOrEmpty(Name))
					return SerialNum;
				var s = Name.Split(' ');
				string name = s.Length > 0 ? s[0] : Name;
				if (string.IsNullOrEmpty(SerialNum))
					return name;
				if (SerialNum == name)
					return name;
				return String.Format(CultureInfo.CurrentUICulture, "{0} - {1}", name, SerialNum);
			}
		}
		#endregion

		/// <summary>
		/// Name "A" with Type "B" gives "A (B)"; equal values print once.
		/// </summary>
		public override string ToString()
		{
			if (string.IsNullOrEmpty(Name))
				return Type;
			if (string.IsNullOrEmpty(Type))
				return Name;
			if (Type == Name)
				return Name;
			return String.Format(CultureInfo.CurrentUICulture, "{0} ({1})", Name, Type);
		}
	}
}
