namespace Codabix.EntityModel.Modules
{
	/// <summary>
	/// Represents a module channel stub.
	/// </summary>
	public class CodabixModuleChannelStub : CodabixModuleChannel, ICodabixEntityStub
	{
		#region Methods

		/// <inheritdoc />
		public override string ToString()
		{
			// The prefix sets a stub apart from other channels in text output; only its identifier
			// is shown.
			return "Stub: " + Identifier.ToString("D");
		}

		#endregion
	}
}
