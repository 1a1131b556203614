namespace Codabix.Plugin
{
	using Codabix.Configuration;

	public abstract partial class CodabixPlugin<T> where T : CodabixSettings, new()
	{
		/// <summary>
		/// Initializes a plugin class that declares no constructor: the host creating it attaches itself.
		/// </summary>
		protected CodabixPlugin()
			: this(AttachingHost)
		{
		}
	}
}
