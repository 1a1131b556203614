/*
 * Holds settings as a Newtonsoft JSON object tree, where plain properties are values, nested
 * objects are sections and arrays of objects are repeated sections. Each section wrapper shares
 * its underlying JObject with the parent tree, so an edit made through a returned section changes
 * the tree the parent saves. Data enters by parsing a stream or file in Load and leaves as JSON
 * text through Save or ToString.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Lorvirix;
using Codabix.Extensions;

#endregion

namespace Codabix.Configuration;

public partial class CodabixSettingsJData : CodabixSettingsData
{
    #region Constructors

    /// <summary>
    /// Starts with an empty object, so values and sections can be added before any save.
    /// </summary>
    public CodabixSettingsJData() { this.raw = new JObject(); }

    /// <summary>
    /// The given object is stored by reference, not copied, so later changes show in the caller's
    /// JObject and the other way round.
    /// </summary>
    public CodabixSettingsJData(JObject raw) {
        Guard.DenyNull(raw, aa.mo(111066458));
        this.raw = raw;
    }

    #endregion

    #region Data

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly JObject raw;

    #endregion

    #region Public Properties

    public JObject Raw => this.raw;

    #endregion

    #region Public Methods

    #region Load

    /// <summary>
    /// Reads the whole stream as text before parsing, and disposing the StreamReader also closes
    /// the caller's stream.
    /// </summary>
    public static CodabixSettingsJData Load(Stream stream) {
        Guard.DenyNull(stream, aa.mo(111066432));

        using (var reader = new StreamReader(stream)) {
            return new CodabixSettingsJData(reader.ReadToEnd().ParseJObject());
        }
    }

    public static CodabixSettingsJData Load(string filePath) {
        Guard.DenyNullOrEmpty(filePath, aa.mo(111066419));

        // FileMode.Open makes a missing file an error rather than creating it, and FileShare.Read
        // lets other readers open the file at the same time.
        using (var stream = File.Open(filePath, FileMode.Open, FileAccess.Read,
                                      FileShare.Read)) {
            return CodabixSettingsJData.Load(stream);
        }
    }

    #endregion

    public override void ClearSection(string sectionName) {
        Guard.DenyNullOrEmpty(sectionName, aa.mo(111066476));
        // Removes the property whatever it holds, whether a value or a section; an absent name
        // leaves the object unchanged.
        this.raw.Remove(sectionName);
    }

    public override void ClearSections() {
        // ToArray takes a snapshot first, because removing properties while enumerating them would
        // change the collection mid-loop. Only object-valued properties count, so arrays of
        // sections stay.
        foreach (JProperty section in this.raw.Properties().Where(p => p.Value is JObject).ToArray())
            section.Remove();
    }

    public override void ClearValue(string propertyName) {
        Guard.DenyNullOrEmpty(propertyName, aa.mo(111066404));
        this.raw.Remove(propertyName);
    }

    public override CodabixSettingsData GetSection(
        string sectionName,
        CodabixSettingsSectionRetrievalOptions options =
            CodabixSettingsSectionRetrievalOptions.Default) {
        Guard.DenyNullOrEmpty(sectionName, aa.mo(111066476));

        JObject result = null;

        // CreateNew replaces any existing value under that name, even one that is not an object.
        if (options.IsSet(CodabixSettingsSectionRetrievalOptions.CreateNew)) {
            result = new JObject();
            this.raw[sectionName] = result;
        } else {
            var resultToken = this.raw[sectionName];

            if (resultToken == null &&
                options.IsSet(CodabixSettingsSectionRetrievalOptions.CreateIfMissing)) {
                result = new JObject();
                this.raw[sectionName] = result;
            } else if (resultToken != null)
                result = resultToken.Value<JObject>();
        }

        // Reached when the section is absent and neither CreateNew nor CreateIfMissing was given.
        if (result == null) return null;

        // ClearIfExist also runs on a section created just above, which is already empty.
        if (options.IsSet(CodabixSettingsSectionRetrievalOptions.ClearIfExist))
            result.RemoveAll();

        return new CodabixSettingsJData(result);
    }

    public override IEnumerable<CodabixSettingsData> GetSections() {
        foreach (var section in this.raw.PropertyValues().OfType<JObject>())
            yield return new CodabixSettingsJData(section);
    }

    /// <summary>
    /// The method is an iterator, so no step runs, including creating or clearing the array, until
    /// the result is enumerated. CreateNew and ClearIfExist both yield no sections, and array items
    /// that are not objects are skipped.
    /// </summary>
    public override IEnumerable<CodabixSettingsData> GetSections(
        string sectionName,
        CodabixSettingsSectionRetrievalOptions options =
            CodabixSettingsSectionRetrievalOptions.Default) {
        Guard.DenyNullOrEmpty(sectionName, aa.mo(111066476));

        if (options.IsSet(CodabixSettingsSectionRetrievalOptions.CreateNew)) {
            var newSection = new JArray();

            this.raw[sectionName] = newSection;
        } else {
            var container      = this.raw[sectionName];
            JArray currentArray = null;

            if (container == null &&
                options.IsSet(CodabixSettingsSectionRetrievalOptions.CreateIfMissing)) {
                currentArray = new JArray();

                this.raw.Add(new JProperty(sectionName, currentArray));
            } else if (container != null) {
                currentArray = container.Value<JArray>();
            }

            if (currentArray != null) {
                if (options.IsSet(
                        CodabixSettingsSectionRetrievalOptions.ClearIfExist))
                    currentArray.RemoveAll();
                else {
                    foreach (var section in currentArray.Children<JObject>())
                        yield return new CodabixSettingsJData(section);
                }
            }
        }
    }

    [return: MaybeNull]
    public override T GetValue<T>(string propertyName, [AllowNull] T defaultValue = default) {
        Guard.DenyNullOrEmpty(propertyName, aa.mo(111066404));

        // The default is returned only when the property is absent; a property that is present but
        // set to null still goes through Value<T>.
        if (this.raw.Property(propertyName) == null)
            return defaultValue;

        return this.raw.Value<T>(propertyName);
    }

    public IEnumerable<T> GetArrayValue<T>(string propertyName) {
        Guard.DenyNullOrEmpty(propertyName, aa.mo(111066404));

        var propertyArray = this.raw[propertyName];

        if (propertyArray == null)
            return Array.Empty<T>();

        // A present property that does not hold an array makes this cast fail. Select is lazy, so
        // items are converted only when enumerated and reflect the array at that time.
        var jsonArray = (JArray)propertyArray;
        
        return jsonArray.Select(j => j.Value<T>());
    }

    public override void Save(Stream stream) {
        Guard.DenyNull(stream, aa.mo(111066432));

        // leaveOpen keeps the caller's stream open, and disposing the writer flushes the buffered
        // text into it.
        using (var writer = new StreamWriter(stream, System.Text.Encoding.UTF8, 8192,
                                             leaveOpen: true))
            this.Save(writer);
    }

    public override void Save(TextWriter writer) {
        Guard.DenyNull(writer, aa.mo(111066385));

        writer.Write(this.raw.ToString());
    }

    public override void SetValue<T>(string propertyName, T value) {
        Guard.DenyNullOrEmpty(propertyName, aa.mo(111066404));

        // A null value is stored as a null property rather than removed, so GetValue treats it as
        // present.
        this.raw[propertyName] = value != null ? JToken.FromObject(value) : null;
    }

    public override string ToString() {
        return this.raw.ToString();
    }

    #endregion
}
