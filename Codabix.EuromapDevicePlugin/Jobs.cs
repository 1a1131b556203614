using Lorvirix;
using System;
using System.Collections.Generic;
using System.Linq;

// The jobs a session carries (BaseRequest and its kinds) and the commands they write into the job file (ActionBase and its kinds).

internal partial class OperationResult
{
    public Exception GetException() => exception;

    public void ThrowForError()
    {
        if (exception != null)
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(exception).Throw();
    }

    internal static OperationResult Succeeded => Success;
}

internal sealed partial class Outcome<T>
{
    public T GetResult() => GetValue();
}

internal abstract partial class BaseRequest
{
    private CommandContext.SessionState session;
    private int firstCommand;
    private int commandCount;

    internal string GetName() => name;

    /// <summary>The job's result once the machine answered (null before).</summary>
    public OperationResult GetOutcome() => result;

    protected OperationResult GetResponse() => result;

    protected void SetResponse(OperationResult value)
    {
        result = value;
        if (value != null)
            completed?.Invoke();
    }

    protected virtual OperationResult CreateFailure(Exception exception) => new OperationResult(exception);

    internal void Attach(CommandContext.SessionState session, int firstCommand, int commandCount, Action completed)
    {
        this.session = session;
        this.firstCommand = firstCommand;
        this.commandCount = commandCount;
        this.completed = completed;
    }

    /// <summary>Looks for the machine's answer to the job's session and takes the job's result from it.</summary>
    public void Update()
    {
        if (result != null || session == null)
            return;

        var items = session.Poll();
        if (items == null)
            return;

        if (session.Error != null)
        {
            SetResponse(CreateFailure(session.Error));
            return;
        }

        try
        {
            Execute(items, new ExecutionContext(session.Source, session.Name, firstCommand, commandCount));
        }
        catch (Exception ex) when (ex.CanCatch())
        {
            SetResponse(CreateFailure(ex));
        }
    }

    /// <summary>Gives the job up: the session's request is taken back unless the machine answered it.</summary>
    public void Cancel()
    {
        if (result != null)
            return;

        SetResponse(CreateFailure(new OperationCanceledException("The machine did not answer the job '" + name + "' in time.")));
        try
        {
            session?.Release();
        }
        catch (Exception ex) when (ex.CanCatch())
        {
        }
    }

    /// <summary>The first error the machine logged for the job's commands, or the plain success.</summary>
    protected static OperationResult FromErrors(Exception[] errors)
    {
        var error = errors.FirstOrDefault(e => e != null);
        return error != null ? new OperationResult(error) : OperationResult.Succeeded;
    }
}

internal abstract partial class OutcomeSource<T>
{
    protected override OperationResult CreateFailure(Exception exception) => new Outcome<T>(default, exception);

    protected void SetOutcome(T value, ExecutionContext context, ReadOnlyItemList2 items)
    {
        var error = context.GetErrors(items).FirstOrDefault(e => e != null);
        CurrentOutcome = error != null ? new Outcome<T>(default, error) : new Outcome<T>(value);
    }
}

/// <summary>REPORT: the asked parameters into a data file.</summary>
internal sealed partial class ScheduledTask
{
    private string GetFileName() => m_resolvedFileName ??= m_fileName ?? RandomNameSource.CreateName(8) + ".DAT";

    protected internal override NamePattern GetNamePattern()
    {
        var report = new MultiValueDefinition(m_label, m_session, GetFileName(), m_parameter, m_entry, m_names);
        report.SetCondition(m_options);
        report.SetCyclic(m_range);
        return new NamePattern(GetName(), new ActionBase[] { report });
    }

    protected internal override void Execute(ReadOnlyItemList2 items, ExecutionContext context) => SetOutcome(new CommandBinding(context.Source, this, GetFileName()), context, items);

    internal string GetLabel() => m_label;
}

/// <summary>EVENT: alarms or parameter changes into a data file.</summary>
internal sealed partial class ActionRequest
{
    private string GetFileName() => m_resolvedFileName ??= m_fileName ?? RandomNameSource.CreateName(8) + ".DAT";

    protected internal override NamePattern GetNamePattern() => new NamePattern(GetName(), new ActionBase[] { new ParameterDefinition(m_label, m_source, GetFileName(), m_parameter, m_entry, m_session) });

    protected internal override void Execute(ReadOnlyItemList2 items, ExecutionContext context) => SetOutcome(new ChannelBinding(context.Source, this, GetFileName()), context, items);

    public string GetLabel() => m_label;

    internal Source GetSource() => m_source;
}

/// <summary>ABORT: ends a job, report or event on the machine.</summary>
internal sealed partial class ConditionRequest
{
    protected internal override NamePattern GetNamePattern() => new NamePattern(GetName(), new ActionBase[] { condition });

    protected internal override void Execute(ReadOnlyItemList2 items, ExecutionContext context) => SetResponse(FromErrors(context.GetErrors(items)));
}

/// <summary>UPLOAD: a data set of the machine into a file.</summary>
internal sealed partial class UploadRequest
{
    protected internal override NamePattern GetNamePattern() => new NamePattern(GetName(), new ActionBase[] { condition });

    protected internal override void Execute(ReadOnlyItemList2 items, ExecutionContext context) => SetResponse(FromErrors(context.GetErrors(items)));
}

/// <summary>DOWNLOAD: a file into a data set of the machine.</summary>
internal sealed partial class DownloadRequest
{
    protected internal override NamePattern GetNamePattern() => new NamePattern(GetName(), new ActionBase[] { rule });

    protected internal override void Execute(ReadOnlyItemList2 items, ExecutionContext context) => SetResponse(FromErrors(context.GetErrors(items)));
}

/// <summary>SET: one command a parameter; the result holds one outcome a parameter.</summary>
internal sealed partial class KeyValueCollection
{
    protected internal override NamePattern GetNamePattern() => new NamePattern(GetName(), _lines);

    protected internal override void Execute(ReadOnlyItemList2 items, ExecutionContext context)
    {
        CurrentOutcome = new Outcome<IReadOnlyList<OperationResult>>(context.GetErrors(items).Select(error => error != null ? new OperationResult(error) : OperationResult.Succeeded).ToList());
    }
}

/// <summary>GETINFO: the machine's parameters (name, description, unit, kind) into a data file.</summary>
internal sealed partial class Handler
{
    public Handler(string name, string fileName) : base(name)
    {
        this.fileName = fileName;
    }

    private string GetFileName() => fileName ??= RandomNameSource.CreateName(8) + ".DAT";

    protected internal override NamePattern GetNamePattern() => new NamePattern(GetName(), new ActionBase[] { new NamedFault(GetFileName()) });

    protected internal override void Execute(ReadOnlyItemList2 items, ExecutionContext context) => SetOutcome(new BindingDescriptor(context.Source, this, GetFileName()), context, items);
}

/// <summary>The files of a directory (no machine command).</summary>
internal sealed partial class ChildListing
{
    public ChildListing(string name, DeviceConfig config) : base(name)
    {
        this.config = config;
    }

    protected internal override NamePattern GetNamePattern() => new NamePattern(GetName(), Array.Empty<ActionBase>());

    protected internal override void Execute(ReadOnlyItemList2 items, ExecutionContext context)
    {
        CurrentOutcome = new Outcome<ReadOnlyItemList>(new ReadOnlyItemList((config ?? context.Source.Directory).Children().Select(child => new TextBuffer(child.GetKey()))));
    }
}

internal partial struct TextBuffer
{
    public TextBuffer(string text)
    {
        m_text = text;
        m_format = TextFormat.Plain;
        m_offset = 0;
        m_length = text?.Length ?? 0;
        m_complete = true;
        m_prefix = null;
        m_suffix = null;
    }

    private string BuildText()
    {
        var text = (m_text ?? string.Empty).Substring(m_offset, m_length);
        if (m_format == TextFormat.Quoted)
            text = EvaluationContext.Quote(text);
        return m_prefix + text + m_suffix;
    }
}

internal sealed partial class ReadOnlyItemList
{
    public IReadOnlyList<TextBuffer> GetItems() => _items;
}

/// <summary>The data file of a report.</summary>
internal sealed partial class CommandBinding
{
    public StringTable ReadTable() => m_source.ReadTable(m_fileName);

    public void Release() => m_source.Delete(m_fileName);

    internal ScheduledTask GetTask() => m_task;
}

/// <summary>The data file of an event.</summary>
internal sealed partial class ChannelBinding
{
    public ActionRequest GetRequest() => request;

    public StringTable ReadTable() => source.ReadTable(name);

    public void Unsubscribe() => source.Delete(name);
}

/// <summary>The data file of GETINFO.</summary>
internal sealed partial class BindingDescriptor
{
    public StringTable ReadTable() => source.ReadTable(name);

    public void Release() => source.Delete(name);
}

internal abstract partial class ActionBase
{
    internal string GetName() => m_name;
}

/// <summary>The REPORT command.</summary>
internal sealed partial class MultiValueDefinition
{
    internal void SetStart(ValueParameter parameter) => this.parameter = parameter;
    internal void SetStop(TimedEntry entry) => this.entry = entry;
    internal void SetCondition(ChannelOptions options) => this.options = options;
    internal void SetCyclic(RangeBase range) => this.range = range;

    public override string Evaluate(EvaluationContext context) => context.Command(
        "REPORT " + name,
        EvaluationContext.Mode(session),
        EvaluationContext.Quote(fileName),
        "START " + parameter.Describe(),
        "STOP " + entry.Describe(),
        options?.Describe(),
        range?.DescribeCyclic(),
        "PARAMETERS " + context.List(names));
}

/// <summary>The EVENT command.</summary>
internal sealed partial class ParameterDefinition
{
    public override string Evaluate(EvaluationContext context) => context.Command(
        "EVENT " + name,
        EvaluationContext.Mode(session),
        EvaluationContext.Quote(fileName),
        source switch { Source.CurrentAlarms => "CURRENT_ALARMS", Source.Changes => "CHANGES", _ => "ALARMS" },
        "START " + parameter.Describe(),
        "STOP " + entry.Describe());
}

/// <summary>The ABORT command.</summary>
internal sealed partial class ConditionalValue
{
    public override string Evaluate(EvaluationContext context) => context.Command(
        "ABORT",
        selector switch { Selector.Report => "REPORT", Selector.Event => "EVENT", _ => "JOB" },
        pattern);
}

/// <summary>The UPLOAD command.</summary>
internal sealed partial class StatusCondition
{
    public override string Evaluate(EvaluationContext context) => context.Command("UPLOAD", m_dataSet, EvaluationContext.Quote(m_filePath));
}

/// <summary>The DOWNLOAD command.</summary>
internal sealed partial class DefaultStatusRule
{
    public override string Evaluate(EvaluationContext context) => context.Command("DOWNLOAD", m_dataSet, EvaluationContext.Quote(m_filePath));
}

/// <summary>The SET command of one parameter.</summary>
internal sealed partial class NamedPayloadException
{
    public override string Evaluate(EvaluationContext context) => context.Command("SET", messageText, EvaluationContext.Value(messageArg));
}

/// <summary>The GETINFO command.</summary>
internal sealed partial class NamedFault
{
    public override string Evaluate(EvaluationContext context) => context.Command("GETINFO", EvaluationContext.Quote(name));
}

/// <summary>A command as written.</summary>
internal sealed partial class NameAction
{
    public override string Evaluate(EvaluationContext context) => m_text;
}

internal abstract partial class NamedValue
{
    /// <summary>IMMEDIATE/NEVER, a TIME, or a comparison of a parameter.</summary>
    protected string Describe(string always) => m_time.HasValue
        ? "TIME " + EvaluationContext.Time(m_time.Value)
        : m_kind.HasValue ? m_parameterName + " " + EvaluationContext.Operator(m_kind.Value) + " " + EvaluationContext.Value(m_value) : always;
}

/// <summary>When a report or event starts.</summary>
internal sealed partial class ValueParameter
{
    public override string Describe() => Describe("IMMEDIATE");
}

/// <summary>When a report or event stops.</summary>
internal sealed partial class TimedEntry
{
    public override string Describe() => Describe("NEVER");
}

/// <summary>The CONDITION of a report: a parameter compared or its change.</summary>
internal sealed partial class ChannelOptions
{
    private void SetEnabled(bool enabled) => m_enabled = enabled;
    private void SetOptional(bool optional) => m_optional = optional;
    private void SetParameterName(string parameterName) => m_parameterName = parameterName;
    private void SetOperator(Kind? kind) => m_kind = kind;

    public object Value
    {
        get => m_value;
        set => m_value = value;
    }

    internal string Describe()
    {
        if (!m_enabled)
            return null;

        return m_optional || !m_kind.HasValue
            ? "CONDITION " + m_parameterName + " CHANGE"
            : "CONDITION " + m_parameterName + " " + EvaluationContext.Operator(m_kind.Value) + " " + EvaluationContext.Value(m_value);
    }
}

/// <summary>The CYCLIC clause: TIME or SHOT interval, SAMPLES and SESSIONS.</summary>
internal partial class RangeBase
{
    internal RangeBase With(int samples, int sessions)
    {
        this.samples = samples > 0 ? samples : null;
        this.sessions = sessions > 0 ? sessions : null;
        return this;
    }

    protected virtual string DescribeInterval() => null;

    internal string DescribeCyclic()
    {
        var interval = DescribeInterval();
        if (interval == null)
            return null;

        return "CYCLIC " + interval + (samples.HasValue ? " SAMPLES " + samples.Value : null) + (sessions.HasValue ? " SESSIONS " + sessions.Value : null);
    }
}

internal sealed partial class NonNegativeLimit
{
    protected override string DescribeInterval() => "SHOT " + limit;
}

internal sealed partial class DailyTimeSpan
{
    protected override string DescribeInterval() => "TIME " + _maximumEntryTime.ToString(@"hh\:mm\:ss", System.Globalization.CultureInfo.InvariantCulture);
}

internal static partial class RandomNameSource
{
    /// <summary>A random name of upper case letters and digits (starting with a letter) for a data file.</summary>
    public static string CreateName(int length) => _createName(length);

    private sealed partial class RandomNameState
    {
        public string CreateName(int length)
        {
            const string Letters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            const string Characters = Letters + "0123456789";
            var name = new char[length];
            lock (lockObject)
            {
                for (var i = 0; i < length; i++)
                    name[i] = i == 0 ? Letters[random.Next(Letters.Length)] : Characters[random.Next(Characters.Length)];
            }
            return new string(name);
        }
    }
}

internal sealed partial class NamePattern
{
    internal string GetName() => m_name;
}

internal sealed partial class PatternSource
{
    public override string GetName() => m_pattern.GetName();
}

/// <summary>
/// The entries of an event's data file.
/// </summary>
internal abstract class EventBase
{
}

/// <summary>
/// Nodes a job describes.
/// </summary>
internal abstract class NodeContainer
{
}

internal sealed class NodeEntry
{
}

internal sealed partial class ItemSource
{
    private void SetItems(ReadOnlyItemList2 items) => this.items = items;
}
