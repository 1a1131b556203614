using System;
using System.Linq;
using System.Xml.Linq;
using IPS7Lnk.Advanced;
using IPS7Lnk.Advanced.ProjectModel.S7FileLogger.Models;

// The S7 file logger project's elements: the names they are written under and what they are read from.
internal sealed partial class XmlProjectNode
{
    protected override string GetElementName() => ResourceStrings.GetString(-1055695712);
}

internal sealed partial class FileLoggerConfig
{
    protected override string GetElementName() => ResourceStrings.GetString(-1055695711);
}

internal sealed partial class S7FileLoggerConfig
{
    protected override string GetElementName() => ResourceStrings.GetString(-1055695710);
}

internal sealed partial class FileLoggerVariable
{
    protected override string GetElementName() => ResourceStrings.GetString(-1055695709);
}
