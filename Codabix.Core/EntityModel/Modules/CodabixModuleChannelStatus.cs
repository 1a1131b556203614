/*
 * Names the XML status report file of a module channel after its module and channel, in one folder
 * per module.
 */
namespace Codabix.EntityModel.Modules
{
	/// <summary>
	/// Represents the module channel status.
	/// </summary>
	[CodabixEntity(Name = "Status", KeyType = CodabixEntityKeyType.Name, Description = "Provides information about the module channel status.")]
	public class CodabixModuleChannelStatus : CodabixEntityStatus
	{
		#region Methods

		/// <inheritdoc />
		protected override string GetReportFileName()
		{
			var channel = Parent as CodabixModuleChannel;
			// The module is taken from the channel's grandparent, not its direct parent.
			var moduleName = (channel?.Parent?.Parent as ICodabixModule)?.Name;
			var channelName = channel?.Name;
			// Example: module "Plc" with channel "Line1" gives Plc\Line1.Status.xml; a missing
			// name becomes <Unknown>.
			return (moduleName ?? "<Unknown>") + @"\" + (channelName ?? "<Unknown>") + @".Status.xml";
		}

		#endregion
	}
}
