/*
 * Base for settings objects that clone themselves. A subclass overrides CopySettings by passing a
 * fresh instance to CopySettingProperties, which matches public properties by name through
 * reflection. Dictionaries and arrays are filled into the containers the fresh instance already
 * holds. Nested settings are cloned through their own CopySettings, and other writable properties
 * are assigned directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

// ReSharper disable once CheckNamespace

namespace NetInterfaces
{
	[DataContract]
	public class EditedSettings
	{
		/// <summary>
		/// Создает копию настроек.
		/// </summary>
		public virtual EditedSettings CopySettings() { return null; }

		protected EditedSettings CopySettingProperties(EditedSettings copySettings)
		{
			// The target must have the same runtime type as this instance, so each subclass must
			// pass a fresh instance of its exact type.
			if (copySettings.GetType().FullName != GetType().FullName)
			{
				throw new ArgumentException("copySettings type mismatches.");
			}

			PropertyInfo[] copySettingsProperties = copySettings.GetType().GetProperties();

			foreach (PropertyInfo currentProperty in GetType().GetProperties())
			{
				foreach (PropertyInfo SPropertyInfo in copySettingsProperties.Where(SPropertyInfo => currentProperty.Name == SPropertyInfo.Name))
				{

					// Only Dictionary<string,string> values are copied. Their entries are added to
					// the target's existing dictionary, which must not be null or already hold the
					// same keys.
					if (currentProperty.PropertyType.Name == "Dictionary`2")
					{
						if (!(currentProperty.GetValue(this, null) is Dictionary<string, string> dictSource))
						{
							break;
						}

						var dict = SPropertyInfo.GetValue(copySettings, null) as Dictionary<string, string>;
						CopyDictionary(dictSource, dict);

						break;
					}

					// Any array type lands here. The target must already hold an array of equal
					// length, as DoubleOptionArgument does with three elements.
					if (currentProperty.PropertyType.BaseType != null && currentProperty.PropertyType.BaseType.FullName == "System.Array")
					{
						if (!(currentProperty.GetValue(this, null) is System.Array arraySource)) { break; }
						var arr = SPropertyInfo.GetValue(copySettings, null) as System.Array;
						CopyArray(arraySource, arr);

						break;
					}

					// Only direct subclasses of EditedSettings match; deeper ones fall through to
					// plain assignment and share the reference.
					if (currentProperty.PropertyType.BaseType != null && currentProperty.PropertyType.BaseType.FullName == "NetInterfaces.EditedSettings")
					{
						if (!(currentProperty.GetValue(this, null) is EditedSettings childSettings)) { break; }
						SPropertyInfo.SetValue(copySettings, childSettings.CopySettings(), null);
						break;
					}

					if (!SPropertyInfo.CanWrite)
					{
						break;
					}

					// Plain assignment shares reference values between source and copy.
					SPropertyInfo.SetValue(copySettings, currentProperty.GetValue(this, null), null);
					break;
				}
			}
			return copySettings;
		}

		#region Copy array
		private static void CopyDictionary(Dictionary<string, string> dict, Dictionary<string, string> dictCopy)
		{
			if (dict == null) { throw new ArgumentNullException(nameof(dict)); }
			if (dictCopy == null)
			{
				throw new ArgumentNullException(nameof(dictCopy));
			}

			foreach (string key in dict.Keys)
			{
				dictCopy.Add(key, dict[key]);
			}
		}

		private static void CopySettingsArray(EditedSettings[] array, EditedSettings[] arrayCopy)
		{
			if (array == null) { throw new ArgumentNullException(nameof(array)); }
			if (arrayCopy == null) { throw new ArgumentNullException(nameof(arrayCopy)); }

			if (array.Length != arrayCopy.Length)
			{
				throw new ArgumentException("Destination array was not long enough.");
			}

			for (int i = 0; i < array.Length; i++)
			{
				// Null elements are skipped, leaving the copy's slot as it was.
				var settings = array.GetValue(i) as EditedSettings;
				if (settings != null)
				{
					arrayCopy.SetValue(settings.CopySettings(), i);
				}
			}

		}

		private static void CopyArray(System.Array array, System.Array arrayCopy)
		{
			if (array == null) { throw new ArgumentNullException(nameof(array)); }
			if (arrayCopy == null) { throw new ArgumentNullException(nameof(arrayCopy)); }

			if (array.Length != arrayCopy.Length)
			{
				throw new ArgumentException("Destination array was not long enough.");
			}

			if (array is EditedSettings[] varArray)
			{
				CopySettingsArray(varArray, arrayCopy as EditedSettings[]);
				return;
			}

			// Shallow element copy, so reference elements are shared.
			System.Array.Copy(array, arrayCopy, array.Length);
		}
		#endregion
	}
}
