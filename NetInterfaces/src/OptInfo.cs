/*
 * Builds display data for one option code. The constructor normalizes the raw strings, parses the
 * purchased and leased counts, and reads a description from an XML catalog whose child elements
 * carry a Name attribute equal to the code. CurrentDecode reads the same entry's Format value and
 * picks a decoder that turns CurrentRaw into text. Catalog errors are logged, and the code falls
 * back to an empty description or the AsIs format.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Utilities;

// ReSharper disable once CheckNamespace
namespace NetInterfaces
{
	public class OptInfo
	{
		private readonly XElement _xElement;

		public string Code { get; set; }

		public string CurrentRaw { get; set; }

		public int PurchasedRaw { get; set; }

		public int LeasedRaw { get; set; }

		public string Date { get; set; }

		/// <summary>
		/// Возвращает текущее значение опции.
		/// </summary>
		public string Current { get; private set; }

		/// <summary>
		/// Возвращает описание опции.
		/// </summary>
		public string Description { get; private set; }

		public OptInfo(XElement xElement, string code, string currentRaw, string purchasedRaw, string leasedRaw)
		{
			_xElement = xElement;

			Code = code;

			// For _MEM, all three raw values are rescaled before parsing, so the counts hold the
			// rescaled numbers.
			if (Code == "_MEM")
			{
				currentRaw = CalculteMem(currentRaw);
				purchasedRaw = CalculteMem(purchasedRaw);
				leasedRaw = CalculteMem(leasedRaw);
			}

			CurrentRaw = currentRaw;
			// Uses invariant culture with NumberStyles.Any; a failed parse leaves the count at 0.
			int.TryParse(purchasedRaw, NumberStyles.Any, CultureInfo.InvariantCulture, out int purchased);
			int.TryParse(leasedRaw, NumberStyles.Any, CultureInfo.InvariantCulture, out int leased);
			PurchasedRaw = purchased;
			LeasedRaw = leased;

			Description = GetDescription();

			#region Если это аутентификация описание аутентификации

			// Runs after the description lookup and appends the labels in parentheses, so later
			// decoders see the suffixed text.
			if (Code == "AUTH" && int.TryParse(CurrentRaw, out int authValue))
			{
				CurrentRaw = CurrentRaw + " (" + Auth(authValue) + ")";
			}

			#endregion
		}

		/// <summary>
		/// 511 is kept as is. Otherwise, values up to 128 stay, values up to 248 step by 16, and
		/// values above that step by 1024. For example, 200 gives 128 + 72*16 = 1280, and 250 gives
		/// 2048 + 2*1024 = 4096.
		/// </summary>
		private static string CalculteMem(string currentRaw)
		{
			if (!int.TryParse(currentRaw, out int value))
			{
				return currentRaw;
			}

			if (value == 511)
			{
				return 511.ToString(CultureInfo.InvariantCulture);
			}

			if (value <= 128)
			{
				return currentRaw;
			}

			return value <= 248 ? (128 + (value - 128) * 16).ToString(CultureInfo.InvariantCulture) : (2048 + (value - 248) * 1024).ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Описание опции для вывода через интерфейс.
		/// </summary>
		public string Option => string.Format(CultureInfo.CurrentUICulture, "{0} ({1})", Description, Code).Trim();

		/// <summary>
		/// Декодирует текущее значение опции.
		/// </summary>
		public string CurrentDecode()
		{
			// AsIs and any format not listed return CurrentRaw unchanged.
			switch (GetFormat())
			{
				case OptionFormat.YesNo:
					return YesNo();
				case OptionFormat.Dist:
					return Dist();
				case OptionFormat.Lat:
					return Lat();
				case OptionFormat.Mask:
					return Mask();
				case OptionFormat.Mem:
					return Mem();
				case OptionFormat.NoZero:
					return NoZero();
				case OptionFormat.Octo:
					return Octo();
				default:
					return CurrentRaw;
			}
		}

		private string Mask()
		{
			if (!int.TryParse(CurrentRaw, out int value))
			{
				return CurrentRaw;
			}

			string reult = "";

			// Emits binary digits starting from the lowest bit, so 6 gives "011"; zero or negative
			// values give an empty string.
			for (; value > 0; value /= 2)
			{
				long r = value % 2;
				reult += r.ToString(CultureInfo.CurrentCulture);
			}

			reult = new string(reult.ToCharArray());

			return reult;
		}

		private string Octo()
		{
			switch (CurrentRaw)
			{
				case "0":
					return "no";
				case "1":
					return "Heading";
				case "2":
					return "Attitude";
				default:
					return CurrentRaw;
			}
		}

		private string NoZero()
		{
			// Zero or negative numbers show as "no"; non-numeric text is returned unchanged.
			if (int.TryParse(CurrentRaw, out int value) && value <= 0)
			{
				return "no";
			}

			return CurrentRaw;
		}

		private string YesNo()
		{
			switch (CurrentRaw)
			{
				case "1":
					return "yes";
				case "0":
					return "no";
				// Anything other than "1" or "0", including null, shows as "---".
				default:
					return "---";
			}
		}

		private string Dist()
		{
			switch (CurrentRaw)
			{
				case "0":
					return "no";
				case "511":
					return "Unlimited";
				default:
					return CurrentRaw;
			}
		}

		private string Lat()
		{
			if (!int.TryParse(CurrentRaw, out int value))
			{
				return CurrentRaw;
			}

			// Values above 100 are shown as negative, so 105 gives -5.
			if (value > 100)
			{
				value = -(value - 100);
			}

			return value.ToString(CultureInfo.CurrentCulture);
		}

		private string Mem()
		{
			if (!int.TryParse(CurrentRaw, out int value))
			{
				return CurrentRaw;
			}

			// For example, 130 gives 128 + 2*16 = 160.
			if (value > 128)
			{
				value = 128 + (value - 128) * 16;
			}

			return value.ToString(CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// The first label is added for every mask, and the second only when bits 0 to 2 are all
		/// set, so 7 gives both.
		/// </summary>
		private string Auth(int mask)
		{
			var result = new List<string>();

			int currentMask = mask;

			if ((mask & 0) == 0)
			{
				result.Add("Justin Lite");
			}

			if ((currentMask & 0x0007) == 0x0007)
			{
				result.Add("JMT");
			}

			return string.Join(", ", result);
		}

		private OptionFormat GetFormat()
		{
			string format = string.Empty;
			try
			{
				if (_xElement != null)
				{
					// When several catalog entries match the code, the last Format value wins.
					foreach (var xAttribute in (_xElement.Elements()
						.Select(c => new { c, xAttribute = c.Attribute("Name") })
						.Where(c => c.xAttribute != null && c.xAttribute.Value == Code).Select(c => c.c)
						.Select(xElement => xElement.Element("Format")).Where(element =>
							element != null).Select(element => element.Attribute("Value")).Where(xAttribute =>
							xAttribute != null)))
					{
						format = xAttribute.Value;
					}

					if (string.IsNullOrEmpty(format))
					{
						return OptionFormat.AsIs;
					}

					// An unknown name throws; the exception is logged below and the method returns
					// AsIs.
					return (OptionFormat)Enum.Parse(typeof(OptionFormat), format);
				}
			}
			catch (Exception ex)
			{
				Logger.TraceError(ex);
			}

			return OptionFormat.AsIs;
		}

		private string GetDescription()
		{
			try
			{
				if (_xElement != null)
				{
					IEnumerable<XElement> filitered =
						_xElement.Elements().Select(c => new { c, xAttribute = c.Attribute("Name") })
							.Where(c => c.xAttribute != null && c.xAttribute.Value == Code).Select(c => c.c);

					string description = string.Empty;
					// The last matching Description wins; with no match, the result stays empty.
					foreach (var xAttribute in (filitered.Select(xEl => xEl.Element("Description")).Where(
						element => element != null).Select(element =>
						element.Attribute("Value")).Where(xAttribute => xAttribute != null)))
					{
						description = xAttribute.Value;
					}

					return description;
				}
			}
			catch (Exception ex)
			{
				Logger.TraceError(ex);
			}

			return string.Empty;
		}
	}
}
