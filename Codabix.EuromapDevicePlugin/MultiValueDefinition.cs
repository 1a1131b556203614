/*
 * Action that defines a multi-valued entry: a validated identifier name, a session, a file name, a
 * start parameter, a stop entry and a list of extra names. The parameter and the entry go through
 * SetStart and SetStop. Options and range start as null.
 */
using System;

internal sealed partial class MultiValueDefinition : ActionBase
{
    private readonly string name;
    private readonly DeviceSession session;
    private readonly string fileName;

    private ValueParameter parameter = null;
    private TimedEntry entry = null;
    private ChannelOptions options = null;
    private RangeBase range = null;

    private readonly System.Collections.ObjectModel.Collection<string> names;

    public MultiValueDefinition(string name, DeviceSession session, string fileName, ValueParameter parameter, TimedEntry entry, params string[] names) : base(TextLookup.yg(-715693733))
    {
        // The guards run in the order name, file name, parameter, entry, session, so the first
        // failing argument is the one reported. The name pattern check comes after all of them.
        Lorvirix.Guard.DenyNullOrEmpty(name, TextLookup.yg(-715686886));
        Lorvirix.Guard.DenyNullOrEmpty(fileName, TextLookup.yg(-715686903));
        Lorvirix.Guard.DenyNull(parameter, TextLookup.yg(-715685902));
        Lorvirix.Guard.DenyNull(entry, TextLookup.yg(-715685906));
        Lorvirix.Guard.DenyNull(session, TextLookup.yg(-715685925));

        if (!NamePattern.IdentifierPattern.IsMatch(name))
            throw new ArgumentException(TextLookup.yg(-715685944));

        this.name = name;
        this.session = session;
        this.fileName = fileName;
        this.SetStart(parameter);
        this.SetStop(entry);

        // A null params array gives an empty collection. Otherwise Collection<T> wraps the given
        // array instead of copying it.
        this.names = names != null ? new System.Collections.ObjectModel.Collection<string>(names) : (new System.Collections.ObjectModel.Collection<string>());
    }
}
