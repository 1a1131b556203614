/*
 * Base settings entity for a module channel; a plain instance describes itself as unknown in text.
 */
using Codabix;

namespace Codabix.EntityModel.Modules
{
	/// <summary>
	/// Represents module channel settings.
	/// </summary>
	[CodabixEntity(Name = "Settings", KeyType = CodabixEntityKeyType.Name, Description = "Defines the different settings which apply to a module channel.")]
	public class CodabixModuleChannelSettings : CodabixEntityObject
	{
		#region Methods

		/// <inheritdoc />
		public override string ToString()
		{
			// Exact type test, so any derived settings type uses the base ToString instead.
			if (GetType() == typeof(CodabixModuleChannelSettings))
			{
				return "<Unknown>";
			}

			return base.ToString();
		}

		#endregion
	}
}
