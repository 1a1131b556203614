/// <summary>
/// The connection settings.
/// </summary>
internal sealed partial class ConnectionSettings
{
	#region "fields"

	private readonly bool isEnabled;
	private readonly int? timeout;
	private readonly int? retryCount;
	private readonly int? retryDelay;

	#endregion

	#region "constructors and destructors"

	/// <summary>
	/// Initializes an instance of the <see cref="ConnectionSettings"/> class.
	/// </summary>
	public ConnectionSettings()
	{
		// Defaults are set through the properties rather than the readonly fields declared above.
		this.Timeout = 15;
		this.RetryCount = 3;
		this.RetryDelay = 5;
	}

	#endregion
}
