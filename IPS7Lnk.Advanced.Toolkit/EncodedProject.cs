/*
 * A project backed by a ProjectStoreImpl: loading runs the base load and then the store's
 * directory load, and the text encoding is read lazily from the store's settings.
 */
using System.Linq;
using System.Net.NetworkInformation;
using IPS7Lnk.Advanced;
using IPS7Lnk.Advanced.ProjectModel;

internal sealed class EncodedProject : SiemensProject
{
	internal EncodedProject(ProjectStoreImpl store) : base(store)
	{
		this.store = store;
	}

	protected override void Load()
	{
		base.Load();
		this.store.LoadDirectories();
	}

	public override System.Text.Encoding Encoding
	{
		get
		{
			// The first configured encoding is cached; if the list is empty, FirstOrDefault yields
			// null, the lookup repeats on the next read, and the base encoding is returned.
			if (this.encoding == null)
			{
				this.encoding = this.store.GetSettingsStore().GetSettings().GetEncodings().FirstOrDefault<System.Text.Encoding>();
			}
			return this.encoding ?? base.Encoding;
		}
	}

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private string projectName;

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private System.Text.Encoding encoding;

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private ProjectStoreImpl store;
}
