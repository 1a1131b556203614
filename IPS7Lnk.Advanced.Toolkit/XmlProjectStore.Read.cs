using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using IPS7Lnk.Advanced;
using IPS7Lnk.Advanced.ProjectModel;

// The reading half of the XML project store: the elements SaveCore writes, read back.
internal sealed partial class XmlProjectStore
{
    protected override void LoadCore()
    {
        if (!TryReadDocument(out XDocument document) || document.Root == null)
            return;

        projectName = (string)document.Root.Attribute("Name");
        devices.Clear();

        XElement devicesElement = document.Root.Element("Devices");
        if (devicesElement != null)
        {
            foreach (IPlcDevice device in ReadDevices(devicesElement))
                devices.Add(device);
        }
    }

    private PlcBlockInfo DeserializeBlock(IPlcDevice device, XElement element)
    {
        return PlcOperand.TryParse((string)element.Attribute("Type"), out PlcOperand operand) ? new PlcBlockInfo(operand) : null;
    }

    private IPlcDevice DeserializeDevice(XElement element)
    {
        PlcDeviceEndPoint endPoint = DeserializeEndPoint(element.Element("EndPoint"));
        if (endPoint == null)
            return null;

        SimaticDeviceType type = Enum.TryParse((string)element.Attribute("Type"), out SimaticDeviceType deviceType) ? deviceType : SimaticDeviceType.S7300;
        var device = new SimaticDevice(endPoint, type);
        device.Name = (string)element.Attribute("Name") ?? device.Name;
        if (Enum.TryParse((string)element.Attribute("Communication"), out SimaticChannelType channelType))
            device.ChannelType = channelType;

        if (element.Element("Blocks") is XElement blocks)
        {
            foreach (PlcBlockInfo block in ReadBlocks(device, blocks))
                device.Blocks.Add(block);
        }

        if (element.Element("Types") is XElement types)
        {
            foreach (PlcType type1 in ReadTypes(types, device.Types).ToList())
            {
                if (!device.Types.Contains(type1))
                    device.Types.Add(type1);
            }
        }

        if (element.Element("Values") is XElement values)
        {
            foreach (IPlcValue value in ReadValues(values, device.Types))
                device.Values.Add(value);
        }

        if (element.Element("Variables") is XElement objects)
        {
            foreach (PlcObject plcObject in ReadObjects(objects, device.Types))
                device.Objects.Add(plcObject);
        }

        return device;
    }

    private static PlcDeviceEndPoint DeserializeEndPoint(XElement element)
    {
        if (element == null || (string)element.Attribute("Type") != "IP")
            return null;

        return new IPDeviceEndPoint(
            (string)element.Attribute("Address") ?? string.Empty,
            (int?)element.Attribute("Rack") ?? 0,
            (int?)element.Attribute("Slot") ?? 2);
    }

    // a member, value or object names its type either by a nested Type element or by the Type (or its own) name
    private PlcType DeserializeTypeReference(XElement element, string name, PlcTypeCollection types)
    {
        if (element.Element("Type") is XElement typeElement)
            return DeserializeType(typeElement, types);

        string typeName = (string)element.Attribute("Type") ?? name;
        return types.FirstOrDefault(type => type.Name == typeName);
    }

    private IPlcMemberInfo DeserializeMember(XElement element, PlcTypeCollection types)
    {
        string name = (string)element.Attribute("Name");
        PlcType type = DeserializeTypeReference(element, name, types);
        if (type == null)
            return null;

        return new PlcMemberInfo(name, type, (string)element.Attribute("InitialValue"));
    }

    private PlcObject DeserializeObject(XElement element, PlcTypeCollection types)
    {
        string name = (string)element.Attribute("Name");
        PlcType type = DeserializeTypeReference(element, name, types);
        if (type == null)
            return null;

        PlcObject plcObject = type.Address != null || types.Contains(type) ? new PlcObjectRoot(name, type) : new PlcObject(name, type);
        plcObject.Description = (string)element.Element("Description");
        return plcObject;
    }

    private PlcType DeserializeType(XElement element, PlcTypeCollection types)
    {
        string name = (string)element.Attribute("Name");
        Enum.TryParse((string)element.Attribute("TypeCode"), out PlcTypeCode typeCode);

        PlcType relativeType = null;
        if ((string)element.Attribute("RelativeType") is string relativeName)
            relativeType = types.FirstOrDefault(item => item.Name == relativeName);

        PlcAddress address = null;
        if (PlcAddress.TryParse(name, out PlcAddress parsed))
            address = parsed;

        var type = new PlcType(name, typeCode, address, (int?)element.Attribute("Length") ?? -1)
        {
            Identity = (int?)element.Attribute("Identity") ?? 0,
            RelativeType = relativeType,
            Description = (string)element.Element("Description"),
        };

        if ((string)element.Attribute("FrameworkType") is string frameworkType)
            type.FrameworkType = Type.GetType(frameworkType) ?? typeof(object);

        if (element.Element("Members") is XElement members)
        {
            if (Enum.TryParse((string)members.Attribute("Kind"), out PlcTypeLayoutKind kind))
                type.Layout = new PlcTypeLayout(kind, (int?)members.Attribute("Pack") ?? PlcTypeLayout.Default.Pack);
            type.Members = ReadMembers(members, types).ToArray();
        }

        types.Add(type);
        return type;
    }

    private IPlcValue DeserializeValue(XElement element, PlcTypeCollection types)
    {
        string name = (string)element.Attribute("Name");
        PlcType type = DeserializeTypeReference(element, name, types);
        if (type == null)
            return null;

        return new PlcObject(name, type) { Description = (string)element.Element("Description") };
    }
}
