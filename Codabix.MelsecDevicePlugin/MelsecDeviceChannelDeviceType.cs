/*
 * Lists the PLC families a channel can target; the Codabix type attributes give the names and
 * descriptions shown for the setting.
 */
using System.Runtime.CompilerServices;
using Codabix.MelsecDevicePlugin;

namespace Codabix.MelsecDevicePlugin;

[Codabix.CodabixType(Name = "MelsecDeviceType", DisplayName = "Melsec Device Type", Description = "Defines the different device types supported.")]
internal enum MelsecDeviceChannelDeviceType
{
	[CodabixTypeValue(Name = "Q-PLC", DisplayName = "Q-PLC", Description = "Q-PLC")]
	QPlc,
	[CodabixTypeValue(Name = "A-PLC", DisplayName = "A-PLC", Description = "A-PLC")]
	APlc
}
