using System;

namespace Codabix.EntityModel.Modules
{
	/// <summary>
	/// Provides request event information.
	/// </summary>
	public class CodabixModuleChannelControlRequestEventArgs : EventArgs
	{
		#region Constructors

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		public CodabixModuleChannelControlRequestEventArgs(bool isActive)
		{
			// The flag is fixed at construction, since the property has no setter, so every
			// handler of one event sees the same request.
			IsActive = isActive;
		}

		#endregion
		#region Properties

		/// <summary>
		/// Gets if the channel is requested to be active or not.
		/// </summary>
		public bool IsActive { get; }

		#endregion
	}
}
