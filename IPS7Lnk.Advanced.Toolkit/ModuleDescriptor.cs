/*
 * Plain holder for a module's name, display name, nature, links, version, group and tag.
 */
using System;

internal sealed class ModuleDescriptor
{
	private object tag;

	private ObservableGroup group;

	private string name;

	private string displayName;

	private ModuleNature nature;

	private Uri sourceUri;

	private Uri documentationUri;

	private Version version;
}
