/*
 * Models table columns and column values as plain objects, with Field rendering a column
 * definition as text and joining several into one comma-separated list.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text;

namespace Utilities
{
    public class Field
    {
        private readonly bool _isPrimaryKey;
        private readonly bool _isAutoIncrement;
        private readonly bool _isNotNull;

        public string Name { get; private set; }

        public string Type { get; private set; }

        public string IsPrimaryKey
        {
            // Each flag getter returns its keyword or an empty string, so ToString can place all
            // three unconditionally.
            get { return (_isPrimaryKey) ? "PRIMARY KEY" : string.Empty; }
        }

        public string IsAutoIncrement
        {
            get { return (_isAutoIncrement) ? "AUTOINCREMENT" : string.Empty; }
        }

        public string IsNotNull
        {
            get { return (_isNotNull) ? "NOT NULL" : string.Empty; }
        }

        /// <summary>
        /// The isNull argument sets the NOT NULL flag: passing true adds NOT NULL to the output.
        /// </summary>
        public Field(string name,
            string type,
            bool isNull,
            bool isPrimaryKey,
            bool autoIncrement)
        {
            Name = name;
            Type = type;
            _isPrimaryKey = isPrimaryKey;
            _isAutoIncrement = autoIncrement;
            _isNotNull = isNull;
        }

        public override string ToString()
        {
            // Example: Field("Id", "INTEGER", true, true, true) gives "[Id] INTEGER PRIMARY KEY
            // AUTOINCREMENT NOT NULL"; with all flags false the empty keywords leave trailing
            // spaces.
            return String.Format(CultureInfo.CurrentCulture, "[{0}] {1} {2} {3} {4}", Name, Type, IsPrimaryKey, IsAutoIncrement, IsNotNull);
        }

        /// <summary>
        /// Преобразует коллекцию полей в строку.
        /// </summary>
        public static string FieldCollectionToString(Collection<Field> fields)
        {
            if (fields == null)
                throw new ArgumentNullException("fields");

            if (fields.Count == 0)
                return string.Empty;

            var sb = new StringBuilder();
            foreach (var field in fields)
            {
                sb.AppendFormat(CultureInfo.CurrentCulture, "{0},", field);
            }

            // TrimEnd drops the comma after the last field, so two fields give "[A] ...,[B] ...".
            return sb.ToString().TrimEnd(',');
        }
    }

    public class FieldValue
    {
        public string Name { get; private set; }

        public string Value { get; private set; }

        /// <summary>
        /// DbType is the only settable member, left null until a caller assigns it.
        /// </summary>
        public Type DbType { get; set; }

        public FieldValue(string name, string value)
        {
            Name = name;
            Value = value;
        }
    }
}
