using System;
using System.ComponentModel;
using System.Reflection;

namespace Utilities
{
    ///  <summary> 
    /// Атрибут Enum-а, описывающий пользователю имя для отображения.
    /// Требується обязательное переопределение отношения к ресурс файлу.
    /// Например, для библиотеки ресурсов:
    /// [LocalizedEnum("MeasureTypeDescription", NameResourceType = typeof(UiStrings))]
    /// </summary>
    public class LocalizedEnumAttribute : DescriptionAttribute
    {
        private PropertyInfo _nameProperty;
        private Type _resourceType;

        public LocalizedEnumAttribute(string displayNameKey) :base(displayNameKey){ }

        /// <summary>
        /// No key: an attribute cannot learn its member's name, so Description stays empty.
        /// </summary>
        public LocalizedEnumAttribute() : this(string.Empty) { }

        public Type NameResourceType
        {
            get { return _resourceType; }
            set
            {
                _resourceType = value;
                // Looks up a static resource property whose name is the key passed to the
                // constructor; setting null throws.
                _nameProperty = _resourceType.GetProperty(Description);
            }
        }

        public override string Description
        {
            get
            {
                //check if nameProperty is null and return original display name value
                if (_nameProperty == null)
                {
                    return base.Description;
                }

                // Reads a static property; the argument is ignored for static getters.
                return (string)_nameProperty.GetValue(_nameProperty.DeclaringType, null);
            }
        }
    }
}
