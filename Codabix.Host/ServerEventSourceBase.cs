using System;
using Lorvirix;

/// <summary>
/// Server event source base
/// </summary>
internal abstract partial class ServerEventSourceBase : IServerHost
{
	// ################################################################
	// # Fields
	// ################################################################
	#region Fields
	/// <summary>
	/// First event handler
	/// </summary>
	private EventHandler? _firstEventHandler;

	/// <summary>
	/// Second event handler
	/// </summary>
	private EventHandler? _secondEventHandler;

	/// <summary>
	/// Third event handler
	/// </summary>
	private EventHandler? _thirdEventHandler;

	/// <summary>
	/// Fourth event handler
	/// </summary>
	private EventHandler? _fourthEventHandler;

	/// <summary>
	/// Settings
	/// </summary>
	private readonly ServerSettings _settings;
	#endregion

	#region Constructor
	/// <summary>
	/// Constructor
	/// </summary>
	/// <param name="settings">Settings</param>
	protected ServerEventSourceBase(ServerSettings settings)
	{
		// Settings are checked before the field is set, so the read-only _settings is assigned
		// only once, from a value that has passed DenyNull.
		Guard.DenyNull(settings, nameof(settings));

		_settings = settings;
	}
	#endregion

	#region Methods
	/// <summary>
	/// Initialize
	/// </summary>
	public abstract void Initialize();
	#endregion
}
