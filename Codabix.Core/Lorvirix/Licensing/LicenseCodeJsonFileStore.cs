/*
 * Keeps the licence JSON for one name in a file under a settings folder picked by platform and
 * retailer, and implements the base class's locked read-modify-write. Write opens the file through
 * Lock(true), reads the current text with Read, passes it to the callback, writes the result back
 * over the file, and always releases the file through Unlock. The open stream lives in the file
 * field between Lock and Unlock, so Read and the private Write work only after Lock, and one
 * instance can run only one such operation at a time.
 */
using Lorvirix.ProductModel;
using Environment = System.Environment;
using Exception = System.Exception;
using FileMode = System.IO.FileMode;
using FileShare = System.IO.FileShare;
using IOException = System.IO.IOException;
using InvalidDataException = System.IO.InvalidDataException;
using InvalidOperationException = System.InvalidOperationException;
using OSPlatform = System.Runtime.InteropServices.OSPlatform;
using Thread = System.Threading.Thread;
using Func = System.Func<string, string>;

namespace Lorvirix.Licensing;

/// <summary>
/// An implementation of <see cref="LicenseCodeJsonStore" /> that uses a file on local filesystem for storing
/// its licenses json.
/// </summary>
public partial class LicenseCodeJsonFileStore : LicenseCodeJsonStore
{
    private readonly string filePath;
    private FileStream? file;
    private readonly string name;

    /// <summary>
    /// Initializes a new instance of the <see cref="LicenseCodeJsonFileStore" /> class.
    /// </summary>
    /// <param name="name">The file name (base name, w/o ext).</param>
    /// <param name="retailer">The manufacturer settings to use. Defaults to Lorvirix.</param>
    /// <exception cref="T:System.ArgumentNullException"><paramref name="name" /> is <c>null</c>.</exception>
    public LicenseCodeJsonFileStore(string name, Retailer retailer = Retailer.Lorvirix)
    {
        Guard.DenyNull(name);
        this.name = name;

        var licenseServerFolder = retailer == Retailer.Oem
                                      ? _Licensing_Resources.OemSettingsFolderName
                                      : _Licensing_Resources.LorvirixSettingsFolderName;
        string settingsFolder;
        if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            string? programFilesDir = null;
            // In a 32-bit process the folder comes first from the environment variable named in
            // the resources. If that is unset or empty, the common program files folder is used,
            // and DoNotVerify returns its path even when it does not exist.
            if (IntPtr.Size != 8)
            {
                programFilesDir =
                    Environment.GetEnvironmentVariable(_Licensing_Resources.ProgramFilesEnvironmentVariable);
            }

            if (string.IsNullOrEmpty(programFilesDir))
            {
                programFilesDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles,
                    Environment.SpecialFolderOption.DoNotVerify);
            }

            settingsFolder = Path.Combine(programFilesDir,
                licenseServerFolder,
                _Licensing_Resources.LicensesFileParentFolderName);
        }
        else
        {
            settingsFolder = Path.Combine(_Licensing_Resources.ExpectedEmainLinuxLorvirixRoot,
                licenseServerFolder,
                _Licensing_Resources.LicensesFileParentFolderName);
        }

        // For example, the name "licenses" gives the settings folder joined with "licenses" plus
        // the resource extension.
        filePath = Path.Combine(settingsFolder, name + _Licensing_Resources.LicensesExtensionJson);
    }
    /// <summary>
    /// Gets the license name.
    /// </summary>
    /// <value>
    /// The name.
    /// </value>
    public string Name => name;

    /// <summary>
    /// Reads and writes the licence export with an exclusive locking and provides the file content text to a callback.
    /// Then the callback returns text that is written in export back to the file.
    /// </summary>
    /// <param name="callback">A callback.</param>
    protected override void Write(Func callback)
    {
        string? json;
        Lock(true);
        try
        {
            try
            {
                json = this.Read();
            }
            catch (Exception ex) when (ex.CanCatch())
            {
                // A catchable read failure is treated as no stored content, so the callback gets
                // null and its result replaces whatever was in the file.
                json = null;
            }

            var newJson = callback(json);
            Write(newJson);
        }
        finally
        {
            this.Unlock();
        }
    }

    private string? Read()
    {
        if (file == null)
        {
            return null;
        }
        
        var builder = new System.Text.StringBuilder();
        
        // leaveOpen keeps the stream alive after the reader is disposed, so the following Write
        // can still use it.
        using (var reader = new StreamReader(file, System.Text.Encoding.UTF8, true, 4096, leaveOpen: true))
        {
            var buffer = new char[4096];
            long totalChars = 0;
            int size;
            
            while ((size = reader.Read(buffer, 0, buffer.Length)) > 0)
            {
                totalChars += size;
                // The limit counts characters, not bytes: 50 * 1024 * 1024 = 52,428,800
                // characters.
                if (totalChars > 50 * 1024 * 1024) // 50 MB limit for JSON data
                {
                    throw new InvalidDataException("License data exceeds maximum allowed size (50 MB).");
                }
                builder.Append(buffer, 0, size);
            }
        }
        
        // An empty file yields null, the same as a missing file.
        return builder.Length > 0 ? builder.ToString() : null;
    }

    private void Write(string? json)
    {
        if (file == null)
        {
            throw new InvalidOperationException();
        }

        // The reader has moved the position, so the stream is rewound and truncated. Without this,
        // new content shorter than the old would leave stale bytes at the end. A null callback
        // result leaves the file empty.
        file.Seek(0, SeekOrigin.Begin);
        file.SetLength(0);
        var bytes = System.Text.Encoding.UTF8.GetBytes(json ?? string.Empty);
        file.Write(bytes, 0, bytes.Length);
    }


    private void Lock(bool edit)
    {
        // This is cleared first so that a read-mode call on a missing file leaves file null, and
        // Read then returns null.
        file = null;

        var path = filePath;

        if (!edit && !File.Exists(path))
        {
            return;
        }

        if (edit)
        {
            // Edit mode may create the file, so its parent folder must exist first.
            new FileInfo(path).Directory!.Create();
        }

        var numberOfAttempts = 0;
        while (true)
        {
            try
            {
                // Edit mode opens with FileShare.None to hold an exclusive lock. Read mode still
                // lets others read or delete the file.
                file = File.Open(path,
                    !edit ? FileMode.Open : FileMode.OpenOrCreate,
                    !edit ? FileAccess.Read : FileAccess.ReadWrite,
                    !edit ? FileShare.Read | FileShare.Delete : FileShare.None);
            }
            catch (IOException ex) when (ex is not FileNotFoundException) // lock problem
            {
                // Other IOExceptions are taken as sharing conflicts. Failures at counts 0 to 24
                // each sleep 20 ms and retry, and the 26th failed open rethrows.
                if (numberOfAttempts >= 25)
                {
                    throw;
                }

                Thread.Sleep(20);
                numberOfAttempts++;
                continue;
            }

            break;
        }
    }

    private void Unlock()
    {
        file?.Dispose();
        file = null;
    }
}
