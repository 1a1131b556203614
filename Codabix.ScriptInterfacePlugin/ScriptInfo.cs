#nullable enable
using Codabix;

/// <summary>Represents a script that can be executed by Codabix.</summary>
internal sealed record ScriptInfo : ICodabixScript
{
	/// <summary>
	/// Equality and the hash code depend only on this ID and the runtime type, so two instances
	/// with the same ID are equal even when their name, state or source differ.
	/// </summary>
	private readonly long id;

	private readonly string name;

	private readonly string? description;

	private readonly CodabixScriptStrictnessLevel strictnessLevel;

	private readonly bool enabled;

	private readonly CodabixScriptState currentState;

	private readonly string sourceScriptDraft;

	private readonly string sourceScript;

	/// <summary>
	///  Initializes a new instance of the <see cref="ScriptInfo" />
	///  class.
	/// </summary>
	public ScriptInfo(long id, string name, string description, CodabixScriptStrictnessLevel strictnessLevel, bool enabled, CodabixScriptState currentState, string sourceScriptDraft, string sourceScript)
	{
		this.id = id;
		this.name = name;
		this.description = description;
		this.strictnessLevel = strictnessLevel;
		this.enabled = enabled;
		this.currentState = currentState;
		this.sourceScriptDraft = sourceScriptDraft;
		this.sourceScript = sourceScript;
	}

	/// <summary>Gets the ID of the script.</summary>
	public long Id => id;

	/// <summary>Gets the name of the script.</summary>
	public string Name
	{
		get
		{
			return name;
		}

		// The init accessor lets a copy be made with a different name through a with expression;
		// that copy keeps the ID and therefore still equals the original.
		init
		{
			name = value;
		}
	}

	/// <summary>Gets the description of the script.</summary>
	public string? Description => description;

	/// <summary>Gets the level of strictness of the script.</summary>
	public CodabixScriptStrictnessLevel StrictnessLevel => strictnessLevel;

	/// <summary>Gets a value indicating whether the script is enabled.</summary>
	public bool Enabled => enabled;

	/// <summary>Gets the current state of the script.</summary>
	public CodabixScriptState CurrentState => currentState;

	/// <summary>Gets the source script draft of the script.</summary>
	public string SourceScriptDraft => sourceScriptDraft;

	/// <summary>Gets the source script of the script.</summary>
	public string SourceScript => sourceScript;

	/// <summary>Determines whether the given object is equal to the current object.</summary>
	public bool Equals(ScriptInfo? other) => GetType() == (other?.GetType()) && Id == other.Id;

	/// <summary>Calculates and returns the hash code value.</summary>
	public override int GetHashCode() => Id.GetHashCode();
}
