/*
 * Chooses whether channel DateTime values are treated as UTC or as local time.
 */
using Codabix.EntityModel;

namespace Codabix.BeckhoffDevicePlugin;

public enum ChannelDateTimeInterpretation
{
	[CodabixTypeValue(Name = "UTC", DisplayName = "UTC")]
	Utc = 0,

	[CodabixTypeValue(Name = "Local", DisplayName = "Local")]
	Local = 1,
}
