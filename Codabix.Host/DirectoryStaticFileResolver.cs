/*
 * Resolves URL path segments to a readable file under a root directory. Every segment except the
 * last must name a subdirectory and the last must name a file, all matched without regard to case.
 * The result carries an open stream, size and UTC write time for a found, non-hidden file.
 * Otherwise one flag reports that the last segment names a directory, and another is raised when
 * fallback is enabled.
 */
using System;
using System.IO;
using System.Linq;
using Codabix.Common;
using Codabix.Host.Web.Middleware.StaticFiles;
using Codabix.IO;

/// <summary>
/// Static file resolver for a directory
/// </summary>
internal sealed class DirectoryStaticFileResolver : IStaticFileResolver
{
	// ################################################################
	// # Fields
	// ################################################################
	#region Fields
	/// <summary>
	/// Root directory
	/// </summary>
	private readonly DirectoryInfo _directory;

	/// <summary>
	/// Is fallback enabled?
	/// </summary>
	private readonly bool _isFallbackEnabled;
	#endregion

	#region Constructor
	/// <summary>
	/// Constructor
	/// </summary>
	/// <param name="directory">Root directory</param>
	/// <param name="isFallbackEnabled">Is fallback enabled?</param>
	public DirectoryStaticFileResolver(DirectoryInfo directory, bool isFallbackEnabled = false)
	{
		// The directory is kept as given; it is refreshed on each lookup, not here.
		_directory = directory;
		_isFallbackEnabled = isFallbackEnabled;
	}
	#endregion

	// ################################################################
	// # Methods
	// ################################################################
	#region Methods
	/// <summary>
	/// Find file
	/// </summary>
	/// <param name="segments">Path segments</param>
	public (StaticFile?, bool, bool) FindFile(string[] segments)
	{
		DirectoryInfo? directory = _directory;
		// Refresh reloads the cached state, so the Exists checks in the loop and after it see the
		// disk as it is now.
		directory.Refresh();

		(StaticFile?, bool, bool) result = default;

		// The walk stops once a segment is missing. Empty segments leave the default result.
		for (var segmentIndex = 0; segmentIndex < segments.Length && directory != null && directory.Exists; segmentIndex++)
		{
			if (segmentIndex != segments.Length - 1)
			{
				// A missing intermediate folder makes directory null, and that ends the loop.
				directory = directory.EnumerateDirectories().FirstOrDefault(it => string.Equals(it.Name, segments[segmentIndex], StringComparison.OrdinalIgnoreCase));
			}
			else
			{
				var file = directory.EnumerateFiles().FirstOrDefault(it => string.Equals(it.Name, segments[segmentIndex], StringComparison.OrdinalIgnoreCase));

				if (file == null)
				{
					var subDirectory = directory.EnumerateDirectories().FirstOrDefault(it => string.Equals(it.Name, segments[segmentIndex], StringComparison.OrdinalIgnoreCase));
					// If the last name is a folder, the third flag is set, for example "docs"
					// under the root.
					result = (null, false, subDirectory != null);
				}
				else if ((file.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
				{
					// The stream is opened for async reads and lets others write or delete the
					// file. It is not disposed here.
					var stream = new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | CodabixFileShares.Delete, Constants.TransmitBufferSize, true);
					result = (new StaticFile { Stream = stream, Size = stream.Length, LastModificationDate = file.LastWriteTimeUtc }, false, false);
				}
			}
		}

		// A hidden file also leaves Item1 empty, so it can trigger the fallback flag.
		if (!result.Item1.HasValue && _directory.Exists && _isFallbackEnabled)
			result.Item2 = true;

		return result;
	}
	#endregion
}
