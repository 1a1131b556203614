using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Xml;
using Codabix.Configuration;
using Codabix.Engine.Backup;
using Codabix.Security;

/// <summary>
/// Writes a backup into a <c>.cbx</c> archive (zip): the data index entry (<c>index.xml</c>, written last), the project settings
/// (and their password key), the database manifest with one entry per table, and the project files (<c>files/...</c>).
/// The entry and element names are the ones <see cref="BackupArchiveReader"/> reads.
/// </summary>
internal sealed partial class ZipBackupWriter
{
	private const string DatabaseEntryDirectory = "database/";

	private readonly List<string> fileEntryPaths = new List<string>();
	private string? settingsEntryName;
	private string? securityEntryName;
	private string? databaseManifestEntryName;
	private bool completed;

	public void Write(CodabixBackupDataIndex dataIndex)
	{
		index = dataIndex;
		engineVersion = dataIndex.CreationEngineVersion;

		stream = streamGetter();
		archive = new ZipArchive(stream, ZipArchiveMode.Create, false);
	}

	public void Write(CodabixProjectSettings projectSettings, bool isProjectCreation)
	{
		settingsEntryName = CodabixProjectSettings.ProjectSettingsFileName;
		var settingsData = new CodabixSettingsJData();
		projectSettings.Write(settingsData);
		using (var entryStream = CreateEntryStream(settingsEntryName))
			settingsData.Save(entryStream);

		// The password key of the settings goes with them only when the backup includes the security keys.
		if (isProjectCreation)
		{
			securityEntryName = CodabixPasswordSecurity.SettingsPasswordKeyFileName;
			using var entryStream = CreateEntryStream(securityEntryName);
			projectSettings.PasswordSecurity.SaveToStream(entryStream);
		}
	}

	public IBackupWriter? GetWriter() => internalIndexWriter;

	public IBackupEntrySource? GetEntrySource() => tableWriter;

	public void Complete()
	{
		EnsureOpen();

		using (var writer = XmlWriter.Create(CreateEntryStream(StringLookup.Get(-374816057)), xmlWriterSettings))
		{
			writer.WriteStartDocument();
			writer.WriteStartElement(StringLookup.Get(-374816094));
			writer.WriteAttributeString(StringLookup.Get(-374816078), index.CreationBackupVersion.ToString(CultureInfo.InvariantCulture));
			writer.WriteAttributeString(StringLookup.Get(-374815930), index.CreationDate.ToUniversalTime().Ticks.ToString(CultureInfo.InvariantCulture));
			writer.WriteAttributeString(StringLookup.Get(-374815915), index.CreationEngineVersion ?? string.Empty);
			if (index.CreationScanOptions is { } scanOptions)
				writer.WriteAttributeString(StringLookup.Get(-374815887), ((long)scanOptions).ToString(CultureInfo.InvariantCulture));

			if (settingsEntryName != null)
			{
				writer.WriteStartElement(StringLookup.Get(-374815969));
				writer.WriteAttributeString(StringLookup.Get(-374816286), settingsEntryName);
				if (securityEntryName != null)
					writer.WriteAttributeString(StringLookup.Get(-374815967), securityEntryName);
				writer.WriteEndElement();
			}

			if (databaseManifestEntryName != null)
			{
				writer.WriteStartElement(StringLookup.Get(-374816290));
				writer.WriteAttributeString(StringLookup.Get(-374816286), databaseManifestEntryName);
				writer.WriteEndElement();
			}

			if (fileEntryPaths.Count > 0)
			{
				writer.WriteStartElement(StringLookup.Get(-374815793));
				foreach (string filePath in fileEntryPaths)
				{
					writer.WriteStartElement(StringLookup.Get(-374815781));
					writer.WriteAttributeString(StringLookup.Get(-374816358), filePath);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}

			writer.WriteEndElement();
			writer.WriteEndDocument();
		}

		// Disposing of the archive writes its central directory and closes the target stream.
		completed = true;
		archive.Dispose();
		archive = null!;
		stream = null!;
	}

	/// <summary>
	/// Creates the archive entry <paramref name="entryName"/> and returns the stream on which its content is written.
	/// Only one entry can be written at a time.
	/// </summary>
	internal Stream CreateEntryStream(string entryName)
	{
		EnsureOpen();
		return archive.CreateEntry(entryName, CompressionLevel.Optimal).Open();
	}

	/// <summary>
	/// Creates the entry of a project file at <paramref name="pathSegments"/> (relative to the project directory) and records it in the index.
	/// </summary>
	internal Stream CreateFileEntryStream(string[] pathSegments)
	{
		var entryStream = CreateEntryStream(BackupArchiveReader.GetFileEntryName(pathSegments));
		fileEntryPaths.Add(string.Join(StringLookup.Get(-374808614), pathSegments));
		return entryStream;
	}

	/// <summary>
	/// Registers the entry of a table and returns its name.
	/// </summary>
	internal string RegisterTableEntry(string tableName)
	{
		string entryName = GetTableEntryName(idRegistry.Count);
		idRegistry.Add(tableName);
		return entryName;
	}

	/// <summary>
	/// Gets the names of the registered tables in the order of their entries.
	/// </summary>
	internal IList<string> GetRegisteredTables() => idRegistry;

	/// <summary>
	/// Gets the entry name of the table registered at <paramref name="tableIndex"/>.
	/// </summary>
	internal string GetTableEntryName(int tableIndex)
		=> DatabaseEntryDirectory + "tables/" + tableIndex.ToString(CultureInfo.InvariantCulture) + ".xml";

	internal string GetSequencesEntryName() => DatabaseEntryDirectory + "databases.xml";

	/// <summary>
	/// Records the entry of the database manifest (written by the table writer) for the index.
	/// </summary>
	internal string RegisterDatabaseManifest()
	{
		databaseManifestEntryName = DatabaseEntryDirectory + "metadata.xml";
		return databaseManifestEntryName;
	}

	internal static XmlWriterSettings GetXmlWriterSettings() => xmlWriterSettings;

	private void EnsureOpen()
	{
		if (archive == null)
			throw new InvalidOperationException("The backup has no data index.");
	}

	private void Dispose(bool disposing)
	{
		if (!disposing)
			return;

		internalIndexWriter.Dispose();
		if (!completed)
		{
			// An incomplete backup: close what was written (the caller deletes the file).
			try
			{
				archive?.Dispose();
			}
			catch (Exception ex) when (Lorvirix.ExceptionExtensions.CanCatch(ex))
			{
			}
			stream?.Dispose();
		}
	}
}
