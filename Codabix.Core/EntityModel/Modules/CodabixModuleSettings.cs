/*
 * Base settings entity for a module; a plain instance describes itself as unknown in text.
 */
using Codabix;

namespace Codabix.EntityModel.Modules
{
	/// <summary>
	/// Represents module settings.
	/// </summary>
	[CodabixEntity(Name = "Settings", KeyType = CodabixEntityKeyType.Name, Description = "Defines the different settings which apply to a module.")]
	public class CodabixModuleSettings : CodabixEntityObject
	{
		#region Methods

		/// <inheritdoc />
		public override string ToString()
		{
			// Derived settings types skip this branch and use the base ToString.
			if (GetType() == typeof(CodabixModuleSettings))
			{
				return "<Unknown>";
			}

			return base.ToString();
		}

		#endregion
	}
}
