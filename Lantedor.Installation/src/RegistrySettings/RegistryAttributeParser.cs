using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;

namespace Lantedor.Installation.RegistrySettings
{
    /// <summary>
    /// Loads and saves the public fields of an object that carry a
    /// <see cref="RegistryKeyLocationAttribute"/>: int, string, bool, int[], Guid and TimeSpan.
    /// </summary>
    public static class RegistryAttributeParser
    {
        /// <summary>
        /// Sets each attributed field from its registry value. A missing key or value leaves the
        /// field as it is (its default).
        /// </summary>
        public static void LoadObjectFromRegistry(object target)
        {
            foreach (var (field, location) in AttributedFields(target))
            {
                using (RegistryKey key = Hive(location.Hive).OpenSubKey(location.KeyPath, false))
                {
                    object value = key?.GetValue(location.ValueName);
                    if (value != null)
                    {
                        field.SetValue(target, Convert(value, field.FieldType));
                    }
                }
            }
        }

        /// <summary>
        /// Writes each attributed field into its registry value, creating the key when missing;
        /// a null field is not written.
        /// </summary>
        public static void SaveObjectInRegistry(object source)
        {
            foreach (var (field, location) in AttributedFields(source))
            {
                object value = field.GetValue(source);
                if (value == null)
                {
                    continue;
                }
                using (RegistryKey key = Hive(location.Hive).CreateSubKey(location.KeyPath))
                {
                    switch (value)
                    {
                        case int number:
                            key.SetValue(location.ValueName, number, RegistryValueKind.DWord);
                            break;
                        case bool flag:
                            key.SetValue(location.ValueName, flag ? 1 : 0, RegistryValueKind.DWord);
                            break;
                        case int[] numbers:
                            key.SetValue(location.ValueName, numbers.Select(n => n.ToString(CultureInfo.InvariantCulture)).ToArray(), RegistryValueKind.MultiString);
                            break;
                        case TimeSpan time:
                            key.SetValue(location.ValueName, time.ToString("c"), RegistryValueKind.String);
                            break;
                        default:
                            key.SetValue(location.ValueName, value.ToString(), RegistryValueKind.String);
                            break;
                    }
                }
            }
        }

        private static (FieldInfo Field, RegistryKeyLocationAttribute Location)[] AttributedFields(object instance)
        {
            return instance.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)
                .Select(f => (f, f.GetCustomAttribute<RegistryKeyLocationAttribute>()))
                .Where(p => p.Item2 != null)
                .ToArray();
        }

        private static RegistryKey Hive(RegistryHives hive)
        {
            return hive == RegistryHives.CurrentUser ? Registry.CurrentUser : Registry.LocalMachine;
        }

        /// <summary>
        /// A DWORD/QWORD, string, multi-string or binary registry value as the field's type:
        /// bool is non-zero or "true"; int[] comes from a multi-string or from binary 32-bit
        /// integers; Guid from its text or 16 bytes; TimeSpan from its text or ticks.
        /// </summary>
        private static object Convert(object value, Type type)
        {
            if (type == typeof(string))
            {
                return value is string[] lines ? string.Join(Environment.NewLine, lines) : System.Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            if (type == typeof(int))
            {
                return System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
            }
            if (type == typeof(bool))
            {
                return value is string text && bool.TryParse(text, out bool flag) ? flag : System.Convert.ToInt64(value, CultureInfo.InvariantCulture) != 0;
            }
            if (type == typeof(int[]))
            {
                if (value is byte[] bytes)
                {
                    var numbers = new int[bytes.Length / sizeof(int)];
                    Buffer.BlockCopy(bytes, 0, numbers, 0, numbers.Length * sizeof(int));
                    return numbers;
                }
                return (value as string[] ?? new[] { System.Convert.ToString(value, CultureInfo.InvariantCulture) })
                    .Select(n => int.Parse(n, CultureInfo.InvariantCulture)).ToArray();
            }
            if (type == typeof(Guid))
            {
                return value is byte[] bytes ? new Guid(bytes) : new Guid((string)value);
            }
            if (type == typeof(TimeSpan))
            {
                return value is string text ? TimeSpan.Parse(text, CultureInfo.InvariantCulture) : TimeSpan.FromTicks(System.Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            throw new NotSupportedException($"Registry fields of type {type} are not supported.");
        }
    }
}
