/*
 * Loads, holds and saves the application-level settings that pick a project directory. The static
 * constructor builds the settings file path under the user's application data folder, separate for
 * each named instance and lowercased off Windows, and reads an optional project-directory override
 * from the command line. CreateAndLoadInstance reads that file, or on non-Windows an older-style
 * path, and falls back to an empty instance. The path a file was loaded from is kept, so
 * SaveInstance writes back to the same place. EffectiveProjectDirectory combines the override with
 * the stored selection, and Validate and DenyIfEffectiveProjectDirectoryNotDefined check that
 * result.
 */
using System;
using System.IO;
using Codabix.Configuration;
using Codabix.Environment;
using Codabix.NamedInstance;
using Lorvirix;

namespace Codabix.Host.Configuration;

public class CodabixApplicationSettings : CodabixSettings
{
    public const string ProjectDirectoryCommandLineArgumentPrefix = "--project-directory";
    public const string AppDataCompanyFolder = "ExampleVendor";
    public const string AppDataApplicationFolder = "Codabix";

    public static readonly string FilePath;
    public static readonly string? OverrideProjectDirectory;

    private readonly string? filePath;

    private string? selectedProjectDirectory;

    static CodabixApplicationSettings()
    {
        string path;

        var appDataPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData, System.Environment.SpecialFolderOption.DoNotVerify);
        // A named instance "B" gives the folder AppDataApplicationFolder + "_B"; with no instance
        // name there is no suffix, so each instance keeps its own file.
        var instanceFolder = AppDataApplicationFolder + (CodabixNamedInstance.InstanceName == null ? string.Empty : "_" + CodabixNamedInstance.InstanceName);
        path = Path.Combine(AppDataCompanyFolder, instanceFolder, "CodabixApplicationSettings.cabs");

        if (OperatingSystem.IsWindows() is false)
        {
            // Only the relative part is lowercased; the application data root keeps its casing.
            path = path.ToLowerInvariant();
        }

        FilePath = Path.Combine(appDataPath, path);

        var processedCommandLineArguments = CodabixEnvironment.ProcessedCommandLineArguments;
        // If reading the argument fails with a catchable error, the override stays null and the
        // stored selection is used instead.
        try
        {
            var projectDirectory = CodabixEnvironment.GetPrefixedCommandLineArgumentValue(processedCommandLineArguments, ProjectDirectoryCommandLineArgumentPrefix);

            if (projectDirectory is not null)
            {
                OverrideProjectDirectory = projectDirectory;
            }
        }
        catch (Exception ex) when (ex.CanCatch())
        {
            // nop
        }
    }

    /// <summary>
    /// A null filePath marks an instance not read from disk; saving it goes to FilePath.
    /// </summary>
    private CodabixApplicationSettings(string? filePath = null)
    {
        this.filePath = filePath;
    }

    /// <summary>
    /// The command-line override takes precedence and is never stored, because Write only persists
    /// SelectedProjectDirectory.
    /// </summary>
    public string EffectiveProjectDirectory => OverrideProjectDirectory ?? SelectedProjectDirectory;

    public bool IsEffectiveProjectDirectoryDefined => CodabixProjectSettings.IsProjectDirectoryDefined(EffectiveProjectDirectory);

    public string? SelectedProjectDirectory
    {
        get => selectedProjectDirectory;
        set => selectedProjectDirectory = value;
    }

    public static CodabixApplicationSettings CreateAndLoadInstance()
    {
        CodabixApplicationSettings? instance = null;
        try
        {
            if (File.Exists(FilePath) is true)
            {
                instance = LoadInstance(FilePath);
            }
            else if (OperatingSystem.IsWindows() is false)
            {
                // This fallback lowercases only the two folder names, keeps the file name's casing
                // and has no named-instance suffix, so it differs from FilePath off Windows.
                var nonPortablePath = Path.Combine(
                    System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData, System.Environment.SpecialFolderOption.DoNotVerify),
                    AppDataCompanyFolder.ToLowerInvariant(),
                    AppDataApplicationFolder.ToLowerInvariant(),
                    "CodabixApplicationSettings.cabs");

                if (File.Exists(nonPortablePath) is true)
                {
                    instance = LoadInstance(nonPortablePath);
                }
            }
        }
        catch (Exception ex) when (ex.CanCatch())
        {
            /* nop */
        }

        // A missing file or a caught load error yields defaults with no filePath, so a later save
        // targets FilePath, not the fallback location.
        instance ??= new CodabixApplicationSettings();
        return instance;
    }

    public static void SaveInstance(CodabixApplicationSettings settings)
    {
        Guard.DenyNull(settings, nameof(settings));

        var data = new CodabixSettingsJData();
        settings.Write(data);

        // An instance loaded from the fallback path is saved back there.
        data.Save(settings.filePath ?? FilePath);
    }

    private static CodabixApplicationSettings LoadInstance(string filePath)
    {
        var instance = new CodabixApplicationSettings(filePath);
        var data = CodabixSettingsJData.Load(filePath);
        instance.Read(data);

        return instance;
    }

    public override void Read(CodabixSettingsData data)
    {
        Guard.DenyNull(data, nameof(data));

        // Passing the current value as the default leaves it unchanged when the key is absent.
        SelectedProjectDirectory = data.GetValue(nameof(SelectedProjectDirectory), SelectedProjectDirectory);
    }

    public override void Write(CodabixSettingsData data)
    {
        Guard.DenyNull(data, nameof(data));

        data.SetValue(nameof(SelectedProjectDirectory), SelectedProjectDirectory);
    }

    public override void Apply(CodabixSettings settings)
    {
        Guard.DenyNull(settings, nameof(settings));

        // Settings of any other type are ignored without error.
        var typedSettings = settings as CodabixApplicationSettings;
        if (typedSettings is not null)
        {
            selectedProjectDirectory = typedSettings.selectedProjectDirectory;
        }
    }

    public override CodabixSettings Clone()
    {
        // The clone keeps filePath, so saving it writes to the same file as the original.
        var clone = new CodabixApplicationSettings(this.filePath)
        {
            selectedProjectDirectory = this.selectedProjectDirectory,
        };

        return clone;
    }

    public void Validate()
    {
        // Whether a directory counts as defined is decided by CodabixProjectSettings, applied to
        // the override or else the stored selection.
        if (IsEffectiveProjectDirectoryDefined is false)
        {
            var message = LocalizedStrings.CodabixApplicationSettingsEffectiveProjectDirectoryUndefined;
            throw new CodabixProjectSettingsValidationException(nameof(CodabixApplicationSettings), message);
        }
    }

    public void DenyIfEffectiveProjectDirectoryNotDefined()
    {
        CodabixProjectSettings.DenyIfProjectDirectoryNotDefined(EffectiveProjectDirectory);
    }
}
