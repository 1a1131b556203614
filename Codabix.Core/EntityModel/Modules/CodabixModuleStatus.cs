
/*
 * Names a module's XML status report file General.Status.xml inside a folder named after the
 * module.
 */
namespace Codabix.EntityModel.Modules
{
	/// <summary>
	/// Represents the module status.
	/// </summary>
	[CodabixEntity(Name = "Status", KeyType = CodabixEntityKeyType.Name, Description = "Provides information about the module status.")]
	public class CodabixModuleStatus : CodabixEntityStatus
	{
		#region Methods

		/// <inheritdoc />
		protected override string GetReportFileName()
		{
			var module = Parent as ICodabixModule;
			// Without a module parent or name, the folder becomes <Unknown>.
			return (module?.Name ?? "<Unknown>") + @"\General.Status.xml";
		}

		#endregion
	}
}
