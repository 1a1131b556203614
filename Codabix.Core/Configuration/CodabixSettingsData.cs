/*
 * Abstract store for hierarchical settings: named sections hold typed property values and can be
 * saved to a stream or a writer. Subclasses supply the storage and the raw strings. ConvertValue
 * turns those strings into the requested type, and Save(string) adds file handling on top of
 * Save(Stream).
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Codabix.Configuration
{
    public abstract class CodabixSettingsData
    {
        public virtual string? Name => null;

        public abstract void ClearSection(string sectionName);

        public abstract void ClearSections();

        public abstract void ClearValue(string propertyName);

        public abstract CodabixSettingsData GetSection(string sectionName, CodabixSettingsSectionRetrievalOptions options = CodabixSettingsSectionRetrievalOptions.Default);

        public abstract IEnumerable<CodabixSettingsData> GetSections();

        public abstract IEnumerable<CodabixSettingsData> GetSections(string sectionName, CodabixSettingsSectionRetrievalOptions options = CodabixSettingsSectionRetrievalOptions.Default);

        public abstract T GetValue<T>(string propertyName, T defaultValue = default!);

        public abstract void Save(Stream stream);

        public abstract void Save(TextWriter writer);

        public abstract void SetValue<T>(string propertyName, T value);

        public void Save(string filePath)
        {
            // GetDirectoryName returns null for a root path, which is rejected here. A bare file
            // name gives an empty directory, so nothing is created.
            string directory = Path.GetDirectoryName(filePath) ?? throw new ArgumentException();
            if (directory.Length > 0 && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            // FileMode.Create truncates an existing file, so earlier content is replaced.
            using (FileStream stream = File.Open(filePath, FileMode.Create, FileAccess.Write))
            {
                Save(stream);
            }
        }

        protected T ConvertValue<T>(string propertyName, string? value, T defaultValue = default!)
        {
            if (value == null)
            {
                return defaultValue;
            }
            // Nullable types are unwrapped, so int? converts like int and the result is boxed back
            // into T.
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type == typeof(string))
            {
                return (T)(Object)value;
            }

            if (type.IsEnum)
            {
                try
                {
                    // Enum names are matched case-insensitively, and a failure is rethrown with
                    // the property name for context.
                    return (T)Enum.Parse(type, value, true);
                }
                catch (ArgumentException exception)
                {
                    throw new ArgumentException($"Value {value} is not a valid enumeration constant of {propertyName}.", exception);
                }
            }

            if (type == typeof(Guid) || type == typeof(Guid?))
            {
                Guid guid;
                // An unparsable Guid does not throw; it yields Guid.Empty instead.
                if (Guid.TryParse(value, out guid))
                {
                    return (T)(Object)guid;
                }
                if (type == typeof(Guid))
                {
                    return (T)(Object)Guid.Empty;
                }
                else if (type == typeof(Guid?))
                {
                    return default!;
                }
            }

            // Every other type goes through Convert.ChangeType with the current culture, so "42"
            // becomes 42 for int, and invalid text throws FormatException.
            return (T)Convert.ChangeType(value, type);
        }
    }
}
