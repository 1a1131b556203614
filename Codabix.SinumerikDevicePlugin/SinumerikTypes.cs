using Codabix;
using Codabix.NodeConfiguration.ContextMenu;
using Codabix.Plugin;
using System.Threading.Tasks;

namespace Codabix.SinumerikDevicePlugin
{
	[CodabixType(Name = "SinumerikDeviceType", DisplayName = "Sinumerik Device Type", Description = "Defines the different device types supported.")]
	internal enum DeviceChannelDeviceType
	{
		[CodabixTypeValue(Name = "SolutionLine", DisplayName = "SINUMERIK solution line", Description = "SINUMERIK 840D sl")]
		SolutionLine,
		[CodabixTypeValue(Name = "PowerLine", DisplayName = "SINUMERIK powerline", Description = "SINUMERIK 840D powerline")]
		PowerLine
	}
}

/// <summary>The variables of a Sinumerik channel.</summary>
internal sealed class ChannelConfiguration : CodabixBasicModuleVariableCollection<NckVariable>
{
}

/// <summary>The "Generate Configuration" wizard (.ldf import) offered on the channel's Variables node.</summary>
internal sealed class VariableContextMenuAction : CodabixContextMenuAction
{
	private readonly ICodabixNodeService _Service;
	private readonly SinumerikChannel _SinumerikChannel;

	public VariableContextMenuAction(ICodabixNodeService service, SinumerikChannel sinumerikChannel) : base("Generate Configuration")
	{
		_Service = service;
		_SinumerikChannel = sinumerikChannel;
	}

	public override Task<CodabixContextMenuResult> HandleActionAsync(ICodabixNode node)
	{
		return Task.FromResult<CodabixContextMenuResult>(new ImportWizard(_Service, _SinumerikChannel));
	}
}

internal sealed partial class SinumerikChannelSettings
{
	/// <summary>The channel's member shown in the device's channel configuration.</summary>
	public const string DeviceRootItemName = "Settings";
}
