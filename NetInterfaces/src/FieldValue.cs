/*
 * Holds a name and string value fixed at construction, plus a type callers may set later.
 */
using System;

namespace NetInterfaces
{
	public class FieldValue
	{
		public string Name
		{
			get;
			private set;
		}

		public string Value
		{
			get;
			private set;
		}
		public Type DbType
		{
			get;
			set;
		}

		public FieldValue(string name, string value)
		{
			Name = name;
			Value = value;
		}
	}
}
