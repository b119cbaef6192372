using System.Runtime.Serialization;
using System.Xml.Serialization;
using Utilities;

// ReSharper disable once CheckNamespace
namespace NetInterfaces
{
	/// <summary>
	/// The DataMember attributes sit on the fields, so the serialized format is tied to the field
	/// names.
	/// </summary>
	[DataContract]
	public class RcUserSettings : EditedSettings
	{
		[DataMember]
		private string _name;

		[DataMember]
		private RcResourcePriority _resourcePriority;

		[DataMember]
		private UUID[] _autoRunTemplates;
		[DataMember]
		private UUID[] _autoRunTemplates_b;

		[DataMember]
		private UserTaskSettings[] _taskSettings;

		[DataMember]
		private string[] _protectedChannels;

		[DataMember]
		private bool _orderAcs;
		
		/// <summary>
		/// Имя настроек.
		/// </summary>
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		/// <summary>
		/// Приоритет ресурса.
		/// </summary>
		public RcResourcePriority ResourcePriority
		{
			get { return _resourcePriority; }
			set { _resourcePriority = value; }
		}

		/// <summary>
		/// Автозагрузка шаблонов.
		/// </summary>
		[XmlIgnore]
		public bool AutoRunCaching
		{
			// Requires AutoRunTemplates to be set; a null array throws here. This property has no
			// setter, so the reflective copy skips it.
			get { return (AutoRunTemplates.Length > 0); }
		}

		[XmlIgnore]
		public bool AutoRunCaching_b
		{
			// Same rule for AutoRunTemplates_b.
			get { return (AutoRunTemplates_b.Length > 0); }
		}

		/// <summary>
		/// Шаблоны для автозагрузки.
		/// </summary>
		public UUID[] AutoRunTemplates
		{
			get { return _autoRunTemplates; }
			set { _autoRunTemplates = value; }
		}

		public UUID[] AutoRunTemplates_b
		{
			get { return _autoRunTemplates_b; }
			set { _autoRunTemplates_b = value; }
		}

		//добавлено в версии 2.0.3.9
		/// <summary>
		/// Признак конвертации настроек в порядке возрастания.
		/// Это нужно для совместимости со старым форматом, где OrderAcs включен по умолчанию.
		/// Поэтому настройки на старом формате нужно прогнать в порядке возрастания.
		/// </summary>
		public bool OrderAcs
		{
			get { return _orderAcs; }
			set { _orderAcs = value; }
		}

		/// <summary>
		/// XmlIgnore hides this property from XmlSerializer, but the DataContract serializer still
		/// writes _taskSettings.
		/// </summary>
		[XmlIgnore]
		public UserTaskSettings[] TaskSettings
		{
			get
			{
				return _taskSettings;
			}
			set
			{
				_taskSettings = value;
			}
		}

		public string[] ProtectedChannels
		{
			get
			{
				return _protectedChannels;
			}
			set
			{
				_protectedChannels = value;
			}
		}

		/// <summary>
		/// The reflective copy fills the new instance's existing arrays, so see EditedSettings for
		/// the rules on arrays.
		/// </summary>
		public override EditedSettings CopySettings()
		{
			var copy = CopySettingProperties(new RcUserSettings());
			return copy as RcUserSettings;
		}
	}
}
