/*
 * Action that defines one parameter: an identifier name plus a source, file name, value parameter,
 * timed entry and session. The session defaults to Default.
 */
using System;
using Lorvirix;

internal sealed partial class ParameterDefinition : ActionBase
{
    private readonly string name;
    private readonly Source source;
    private readonly ValueParameter parameter;
    private readonly TimedEntry entry;
    private readonly DeviceSession session;
    private readonly string fileName;

    public ParameterDefinition(string name, Source source, string fileName, ValueParameter parameter, TimedEntry entry, DeviceSession session = DeviceSession.Default)
        : base(TextLookup.yg(-715693711))
    {
        // Only the name is validated: empty fails the guard, and anything else must match the
        // identifier pattern. File name, parameter and entry may be null.
        Guard.DenyNullOrEmpty(name, TextLookup.yg(-715693317));

        if (!NamePattern.IdentifierPattern.IsMatch(name))
            throw new ArgumentException(TextLookup.yg(-715693333));

        this.name = name;
        this.source = source;
        this.fileName = fileName;
        this.parameter = parameter;
        this.entry = entry;
        this.session = session;
    }
}
