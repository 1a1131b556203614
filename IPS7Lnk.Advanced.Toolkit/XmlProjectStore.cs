/*
 * Saves a PLC project as one XML document with the shape Project > Devices > Device, and reads its
 * parts back. Saving builds the whole tree in memory and then writes it to the storage in one
 * step. Within a device, a single list of types already written is shared by the Types, Values and
 * Variables sections. The first time a type appears it is written in full, and later uses refer to
 * it by name and type code. The Read methods are lazy iterators over child elements, and they keep
 * only the entries that deserialize to the expected kind.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using IPS7Lnk.Advanced;
using IPS7Lnk.Advanced.ProjectModel;
using IPS7Lnk.Advanced.ProjectModel.Storage;

internal sealed partial class XmlProjectStore : PlcProjectStoreFile, IPlcProjectDataStore
{
    #region Fields
    /// <summary>
    /// Identifies this store kind. The debugger attribute here and on the fields below only hides
    /// the members from debugger views.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public static readonly string StoreIdentifier = "xml";
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private PlcDeviceCollection devices;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string projectName;
    #endregion

    /// <summary>
    /// The file format passed to the base class is fixed to UTF-8. The device collection starts
    /// empty and is filled by Save.
    /// </summary>
    public XmlProjectStore(PlcProjectStorage storage) : base(storage, new Utf8ProjectFileFormat())
    {
        devices = new PlcDeviceCollection();
    }

    /// <summary>
    /// Returns the live collection itself, so callers who add to it change what SaveCore writes.
    /// </summary>
    public PlcDeviceCollection Devices => devices;

    public string ProjectName { get => projectName; set => projectName = value; }

    protected override void SaveCore()
    {
        // The complete XML text is built before the storage is touched. If serialization throws,
        // nothing has been created or written yet.
        string content = new XDocument(
            new XElement("Project",
                new XAttribute("Name", projectName),
                SerializeDevices(devices))).ToString();

        PlcProjectStorage storage = Storage;

        // Creates the storage on the first save, so that TryWrite has a target.
        if (storage.Exists == false) storage.Create();

        // If TryWrite fails, the save ends quietly with nothing written and no exception.
        if (storage.TryWrite(out StreamWriter writer))
        {
            try
            {
                writer.Write(content);
            }
            finally
            {
                // Runs even when Write throws, so the writer is never left open.
                writer.Close();
            }
        }
    }

    /// <summary>
    /// Stores that do not implement IPlcProjectDataStore are ignored without error.
    /// </summary>
    public override void Save(IPlcProjectStore store)
    {
        if (store is IPlcProjectDataStore dataStore)
        {
            projectName = dataStore.ProjectName;

            // Devices are appended to the existing collection, which is not cleared first.
            foreach (IPlcDevice device in dataStore.Devices) devices.Add(device);

            SaveCore();
        }
    }

    private XElement SerializeBlock(PlcBlockInfo block)
    {
        // A block is written with only its operand as the Type attribute.
        var element = new XElement("Block",
                new XAttribute("Type", block.Operand)
                );
        return element;
    }

    private IEnumerable<PlcBlockInfo> ReadBlocks(IPlcDevice device, XElement element)
    {
        // Enumerated lazily. Elements for which DeserializeBlock yields no PlcBlockInfo are
        // skipped.
        foreach (XElement blockElement in element.Elements("Block"))
        {
            if (DeserializeBlock(device, blockElement) is PlcBlockInfo block) yield return block;
        }
        yield break;
    }

    private XElement SerializeBlocks(PlcBlockInfoCollection blocks)
    {
        var blocksElement = new XElement("Blocks");

        foreach (PlcBlockInfo block in blocks)
        {
            XElement blockElement = SerializeBlock(block);
            blocksElement.Add(blockElement);
        }

        return blocksElement;
    }

    private XElement SerializeDevice(IPlcDevice device)
    {
        var element = new XElement("Device",
            new XAttribute("Name", device.Name)
            );

        // Only SimaticDevice instances get the Kind, Type and Communication attributes and a
        // Blocks section. Other devices write just Name, EndPoint, Types, Values and Variables.
        var simaticDevice = device as SimaticDevice;
        if (simaticDevice != null)
        {
            element.Add(
                new XAttribute("Kind", "Simatic"),
                new XAttribute("Type", simaticDevice.Type),
                new XAttribute("Communication", simaticDevice.ChannelType)
                );
        }

        element.Add(SerializeEndPoint(device.EndPoint));

        if (simaticDevice != null) element.Add(SerializeBlocks(simaticDevice.Blocks));

        // A fresh list per device, filled by SerializeType as types are written. The call order
        // Types, then Values, then Variables means that values and objects usually find their type
        // already written and only reference it.
        var types = new List<PlcType>();
        element.Add(
            SerializeTypes(device.Types, types),
            SerializeValues(device.Values, types),
            SerializeObjects(device.Objects, types));

        return element;
    }

    private IEnumerable<IPlcDevice> ReadDevices(XElement element)
    {
        foreach (XElement deviceElement in element.Elements("Device"))
        {
            if (DeserializeDevice(deviceElement) is IPlcDevice device) yield return device;
        }

        yield break;
    }

    private XElement SerializeDevices(PlcDeviceCollection deviceCollection)
    {
        var devicesElement = new XElement("Devices");

        foreach (IPlcDevice device in deviceCollection)
        {
            XElement deviceElement = SerializeDevice(device);
            devicesElement.Add(deviceElement);
        }

        return devicesElement;
    }

    private XElement SerializeEndPoint(PlcDeviceEndPoint endPoint)
    {
        var element = new XElement("EndPoint");

        // Only IP endpoints get attributes. Any other endpoint kind yields an empty EndPoint
        // element.
        if (endPoint is IPDeviceEndPoint ipEndPoint)
        {
            element.Add(
                new XAttribute("Type", "IP"),
                new XAttribute("Address", ipEndPoint.Address.ToString()),
                new XAttribute("Rack", ipEndPoint.Rack),
                new XAttribute("Slot", ipEndPoint.Slot)
            );
        }

        return element;
    }

    private XElement SerializeMember(IPlcMemberInfo member, IList<PlcType> types)
    {
        var element = new XElement("Member",
                new XAttribute("Name", member.Name)
                );

        if (member is IPlcValueInfo valueInfo)
        {
            // The invariant culture keeps the text independent of the machine's settings. For
            // example, a double 1.5 is written as "1.5", never as "1,5".
            element.Add(new XAttribute("InitialValue",
                Convert.ToString(valueInfo.InitialValue, CultureInfo.InvariantCulture)));
        }


        PlcType type = member.Type;
        // A type that is already written is referenced instead of repeated. The Type attribute is
        // left out when the member's name equals the type's name, and a Length of -1 means no
        // length and is not written.
        if (types.Contains(type))
        {
            if (member.Name != type.Name)
                element.Add(new XAttribute("Type", type.Name));
            element.Add(new XAttribute("TypeCode", type.TypeCode));
            if (type.Length != -1)
                element.Add(new XAttribute("Length", type.Length));
        }
        else
        {
            // The first use of a type embeds its full definition, and SerializeType adds the type
            // to the list so that later uses become references.
            element.Add(SerializeType(type, types));
        }

        return element;
    }

    private IEnumerable<IPlcMemberInfo> ReadMembers(XElement element, PlcTypeCollection types)
    {
        foreach (XElement memberElement in element.Elements("Member"))
        {
            if (DeserializeMember(memberElement, types) is IPlcMemberInfo member)
                yield return member;
        }
        yield break;
    }

    private XElement SerializeMembers(PlcTypeLayout layout, IPlcMemberInfo[] members, IList<PlcType> types)
    {
        var membersElement = new XElement("Members");

        // Kind and Pack are written only for a non-default layout, so a missing attribute on
        // reading stands for PlcTypeLayout.Default.
        if (layout != PlcTypeLayout.Default)
            membersElement.Add(
                new XAttribute("Kind", layout.Kind),
                new XAttribute("Pack", layout.Pack)
            );

        foreach (IPlcMemberInfo member in members)
        {
            XElement memberElement = SerializeMember(member, types);
            membersElement.Add(memberElement);
        }
        return membersElement;
    }

    private XElement SerializeObject(PlcObject plcObject, IList<PlcType> types)
    {
        var element = new XElement("Object",
            new XAttribute("Name", plcObject.Name)
        );

        if (string.IsNullOrEmpty(plcObject.Description) == false)
        {
            element.Add(new XElement("Description", plcObject.Description));
        }

        // Works the same way as in SerializeMember: a type seen before becomes a reference, and a
        // new type is written inline and recorded.
        PlcType type = plcObject.Type;
        if (types.Contains(type))
        {
            if (plcObject.Name != type.Name)
                element.Add(new XAttribute("Type", type.Name));
            element.Add(new XAttribute("TypeCode", type.TypeCode));
            if (type.Length != -1)
                element.Add(new XAttribute("Length", type.Length));
        }
        else
        {
            element.Add(SerializeType(type, types));
        }
        return element;
    }

    private IEnumerable<PlcObject> ReadObjects(XElement element, PlcTypeCollection types)
    {
        foreach (XElement objectElement in element.Elements("Object"))
        {
            if (DeserializeObject(objectElement, types) is PlcObject plcObject)
                yield return plcObject;
        }

        yield break;
    }

    private XElement SerializeObjects(PlcObjectCollection objects, List<PlcType> types)
    {
        // The element is named Variables, not Objects.
        var objectsElement = new XElement("Variables");

        // Root objects are written before all other objects, so their types are defined first and
        // the other objects can reference them.
        foreach (PlcObject plcObject in objects.Where(item => item is PlcObjectRoot))
        {
            XElement objectElement = SerializeObject(plcObject, types);
            objectsElement.Add(objectElement);
        }

        foreach (PlcObject plcObject in objects.Where(item => (item is PlcObjectRoot) == false))
        {
            XElement objectElement = SerializeObject(plcObject, types);
            objectsElement.Add(objectElement);
        }

        return objectsElement;
    }

    private XElement SerializeType(PlcType type, IList<PlcType> types)
    {
        var element = new XElement("Type",
                new XAttribute("Name", type.Name)
                );

        // A type without a RelativeType records its .NET framework type by full name. A type with
        // one records the relative type's name instead.
        if (type.RelativeType == null)
        {
            element.Add(
                new XAttribute("Identity", type.Identity),
                new XAttribute("TypeCode", type.TypeCode),
                new XAttribute("FrameworkType", type.FrameworkType.FullName)
                );
        }
        else
        {
            element.Add(
                new XAttribute("Identity", type.Identity),
                new XAttribute("TypeCode", type.TypeCode),
                new XAttribute("RelativeType", type.RelativeType.Name)
                );
        }

        if (type.Length != -1)
            element.Add(new XAttribute("Length", type.Length));

        if (string.IsNullOrEmpty(type.Description) == false)
        {
            element.Add(new XElement("Description", type.Description));
        }

        // The Members section is written only when the type has at least one member. Nested member
        // types are written inline through SerializeMember.
        if (type.Members.Length != 0)
        {
            XElement membersElement = SerializeMembers(type.Layout, type.Members, types);
            element.Add(membersElement);
        }

        // The type is recorded only after its members are serialized. Any later use of the same
        // instance in this device is then written as a reference.
        types.Add(type);

        return element;
    }

    private IEnumerable<PlcType> ReadTypes(XElement element, PlcTypeCollection types)
    {
        foreach (XElement typeElement in element.Elements("Type"))
        {
            if (DeserializeType(typeElement, types) is PlcType type)
                yield return type;
        }

        yield break;
    }

    private XElement SerializeTypes(PlcTypeCollection typeCollection, IList<PlcType> types)
    {
        var typesElement = new XElement("Types");

        // Primitive types come first, so composite types written next can reference them instead
        // of embedding them.
        foreach (PlcType type in typeCollection.Where(item => item.IsPrimitive))
        {
            XElement typeElement = SerializeType(type, types);
            typesElement.Add(typeElement);
        }

        foreach (PlcType type in typeCollection.Where(item => (item.IsPrimitive == false)))
        {
            XElement typeElement = SerializeType(type, types);
            typesElement.Add(typeElement);
        }

        return typesElement;
    }

    private XElement SerializeValue(IPlcValue value, IList<PlcType> types)
    {
        var element = new XElement("Value",
            new XAttribute("Name", value.Name)
            );

        if (string.IsNullOrEmpty(value.Description) == false)
        {
            element.Add(new XElement("Description", value.Description));
        }

        PlcType type = value.Type;
        // Works the same way as in SerializeMember: an already written type is referenced, and an
        // unseen type is embedded in full and recorded.
        if (types.Contains(type))
        {
            if (value.Name != type.Name)
                element.Add(new XAttribute("Type", type.Name));
            element.Add(new XAttribute("TypeCode", type.TypeCode));
            if (type.Length != -1)
                element.Add(new XAttribute("Length", type.Length));
        }
        else
        {
            element.Add(SerializeType(type, types));
        }
        return element;
    }

    private IEnumerable<IPlcValue> ReadValues(XElement element, PlcTypeCollection types)
    {
        foreach (XElement valueElement in element.Elements("Value"))
        {
            if (DeserializeValue(valueElement, types) is IPlcValue value)
                yield return value;
        }
        yield break;
    }

    private XElement SerializeValues(PlcValueCollection values, IList<PlcType> types)
    {
        var valuesElement = new XElement("Values");

        // Every item goes through the first loop. The second loop's filter passes only items that
        // are not IPlcValue.
        foreach (IPlcValue value in values.Where(item => item is IPlcValue))
        {
            XElement valueElement = SerializeValue(value, types);
            valuesElement.Add(valueElement);
        }

        foreach (IPlcValue value in values.Where(item => (item is IPlcValue) == false))
        {
            XElement valueElement = SerializeValue(value, types);
            valuesElement.Add(valueElement);
        }

        return valuesElement;
    }

    /// <summary>
    /// Reports true only when the storage could be opened and its whole content parsed as XML.
    /// </summary>
    private bool TryReadDocument(out XDocument document)
    {
        document = null;

        if (TryRead(out StreamReader reader))
        {
            try
            {
                string content = reader.ReadToEnd();
                // A parse failure is swallowed, which leaves document null so that the method
                // returns false.
                document = XDocument.Parse(content);
            }
            catch (Exception)
            {
            }
            finally
            {
                // The reader is closed whether parsing succeeded or failed.
                reader.Close();
            }
        }

        return document != null;
    }
}
