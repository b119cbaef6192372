/*
 * Stores a user task's name, identifier and run flags for data-contract serialization. DataMember
 * marks the backing fields, so the serialized member names are the field names. ToString returns
 * Name, which stays null until set.
 */
using System.Runtime.Serialization;

// ReSharper disable once CheckNamespace
namespace NetInterfaces
{
	[DataContract]
	public class UserTaskSettings
	{
		[DataMember]
		private string _name;
		[DataMember]
		private string _uuid;
		[DataMember]
		private bool _isAutoRun;
		[DataMember]
		private bool _isAutoRun_b;
		[DataMember]
		private bool _daily;

		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
			}
		}

		public string Uuid
		{
			get { return _uuid; }
			set { _uuid = value; }
		}

		public bool IsAutoRun { get { return _isAutoRun; } set { _isAutoRun = value; } }

		public bool IsAutoRun_b { get { return _isAutoRun_b; } set { _isAutoRun_b = value; } }

		public bool Daily { get { return _daily; } set { _daily = value; } }

		public override string ToString()
		{
			return Name;
		}
	}
}
