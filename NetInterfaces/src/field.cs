using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text;

namespace NetInterfaces
{
	/// <summary>
	/// Column definition rendered as SQL-like text. Each flag maps to its keyword or to an empty
	/// string.
	/// </summary>
	public class Field
	{
		private readonly bool _isPrimaryKey;
		private readonly bool _isAutoIncrement;
		private readonly bool _isNotNull;

		public string Name
		{
			get;
			private set;
		}

		public string Type
		{
			get;
			private set;
		}

		public string IsPrimaryKey
		{
			get { return _isPrimaryKey ? "PRIMARY KEY" : string.Empty; }
		}

		public string IsAutoIncrement
		{
			get { return _isAutoIncrement ? "AUTOINCREMENT" : string.Empty; }
		}

		public string IsNotNull
		{
			get { return _isNotNull ? "NOT NULL" : string.Empty; }
		}

		public Field(string name, string type, bool isNull, bool isPrimaryKey, bool autoIncrement)
		{
			Name = name;
			Type = type;
			_isPrimaryKey = isPrimaryKey;
			_isAutoIncrement = autoIncrement;
			_isNotNull = !isNull;
		}

		public override string ToString()
		{
			// Unset flags leave blank slots, so the text can end with extra spaces.
			return string.Format(CultureInfo.CurrentCulture, "[{0}] {1} {2} {3} {4}",
								 Name, Type, IsPrimaryKey, IsAutoIncrement, IsNotNull);
		}

		/// <summary>
		///Convert a collection of fields to a single string.
		/// </summary>
		/// <param name="fields">Collection of fields.</param>
		/// <returns> Collection of fields as a single string.Returns empty string
		///if there are no field in the given collection.</returns>
		///<exception cref="ArgumentNullException">
		/// fields is null.
		/// </exception>
		public static string FieldCollectionToString(Collection<Field> fields)
		{
			if (fields == null)
			{
				throw new ArgumentNullException("fields");
			}
			if (fields.Count == 0)
			{
				return string.Empty;
			}

			var textBuilder = new StringBuilder();
			foreach (Field field in fields)
			{
				// Each field is followed by a comma and the last one is trimmed, so two fields
				// give "a,b". Any trailing commas inside the last field's text would be trimmed as
				// well.
				textBuilder.AppendFormat(CultureInfo.CurrentCulture, "{0},", field);
			}

			return textBuilder.ToString().TrimEnd(',');
		}
	}
}
