/*
 * Represents one script with its compiled code, references, settings and run state. The static
 * constructor picks a platform-dependent default delay and compiles an embedded bootstrap script
 * once for all sessions. The main constructor checks its arguments, builds the file and source
 * names, parses the optional segment table and compiles the source. The copy constructor reuses
 * another session's compiled script and settings but creates its own engine. Both constructors
 * test the license; on failure they store the error and enter the Error state instead of calling
 * Initialize.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Codabix;
using Codabix.Engine;
using Jurassic;
using Lorvirix;

internal sealed partial class ScriptSession
{
	private static readonly int defaultDelay;

	private static readonly CompiledScript bootstrapScript;

	private readonly PluginServiceHost host;

	private readonly string name;

	private readonly long id;

	private readonly string fileName;

	private readonly string sourceName;

	private readonly CompiledScript compiledScript;

	private readonly SegmentTable segments;

	private readonly long ownerId;

	private readonly ScriptEngine engine;

	private readonly Exception initializationError;

	private List<string> references;

	private IDictionary<string, string> settings;

	private CodabixScriptState state;

	private bool stopRequested;

	private ScriptRuntime runtime;

	private int runCount;

	private CancellationTokenSource cancellation;

	private long startTimestamp;

	private readonly object syncRoot = new object();

	private bool enabled = true;

	private bool autoRestart = true;

	static ScriptSession()
	{
		if (OperatingSystem.IsWindows())
		{
			// Windows gets 500 and other systems 250; the value is shared by every session.
			defaultDelay = 500;
		}
		else
		{
			defaultDelay = 250;
		}
		ScriptEngine scriptEngine = CreateEngine();
		using (StreamReader reader = new StreamReader(typeof(ScriptSession).Assembly.GetManifestResourceStream(StringLookup.GetString(2120464381)), Encoding.UTF8))
		{
			string text = reader.ReadToEnd();
			// A separate engine compiles the bootstrap script, which is read from the embedded
			// resource as UTF-8.
			bootstrapScript = scriptEngine.Compile(new StringScriptSource(text, StringLookup.GetString(2120463429)));
		}
	}

	public ScriptSession(ScriptSession other)
	{
		// Copying a session that is in the Error state is refused, since its compiledScript may be
		// null.
		if (other.GetState() == CodabixScriptState.Error)
		{
			throw new ArgumentException(StringLookup.GetString(2120463460));
		}
		host = other.host;
		id = other.id;
		name = other.name;
		fileName = other.fileName;
		ownerId = other.ownerId;
		// references and settings are the same collection instances as in other, so a change made
		// through either session is visible to both.
		references = other.references;
		settings = other.settings;
		engine = CreateEngine();
		sourceName = other.sourceName;
		segments = other.segments;
		compiledScript = other.compiledScript;
		try
		{
			CodabixEngine.TestLicense();
		}
		catch (Exception ex) when (ex.CanCatch())
		{
			initializationError = ex;
			SetState(CodabixScriptState.Error);
			return;
		}
		Initialize();
	}

	public ScriptSession(PluginServiceHost host, long id, string name, string source, string segmentText, long ownerId, List<string> references, IDictionary<string, string> settings)
	{
		Guard.DenyNull(host, StringLookup.GetString(2120463524), false);
		Guard.DenyNull(source, StringLookup.GetString(2120463542), false);
		Guard.DenyNull(references, StringLookup.GetString(2120463559), false);
		this.host = host;
		this.id = id;
		this.name = name;
		fileName = this.name + StringLookup.GetString(2120463572);
		this.ownerId = ownerId;
		this.references = references;
		this.settings = settings;
		engine = CreateEngine();
		// sourceName is prefixed with the invariant id, so two sessions with the same name still
		// get distinct source names when their ids differ.
		sourceName = this.id.ToInvariantString() + StringLookup.GetString(2120463578) + fileName;
		try
		{
			// A null segment text, or one that fails to parse, leaves segments null.
			if (segmentText != null)
			{
				segments = SegmentTable.Parse(segmentText);
			}
		}
		catch (Exception ex) when (ex.CanCatch())
		{
		}
		try
		{
			// The source is compiled on a fresh engine, separate from this.engine.
			compiledScript = CreateEngine().Compile(new StringScriptSource(source, sourceName));
			CodabixEngine.TestLicense();
		}
		catch (Exception ex) when (ex.CanCatch())
		{
			initializationError = ex;
			SetState(CodabixScriptState.Error);
			return;
		}
		Initialize();
	}
}
