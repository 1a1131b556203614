using System.Collections.Generic;
using Codabix.Security;
using NPOI.HSSF.UserModel;

internal sealed partial class ExcelChannel
{
    /// <summary>
    /// The password of the settings (saved encrypted; a password that does not decrypt is taken as it is).
    /// </summary>
    private static string ConvertPassword(string? password) =>
        CodabixPasswordSecurity.Instance.TryDecryptPassword(password, out var decrypted) ? decrypted : password ?? string.Empty;
}

internal sealed partial class CellEntity
{
    /// <summary>
    /// Loads the cell's state (its members) from its node.
    /// </summary>
    public void GetState() => Load();
}

internal sealed partial class ExcelExporter
{
    public IWorkbookStorage GetStorage() => Storage;

    /// <summary>
    /// The workbook of the file: the saved file, else the template, else a new workbook.
    /// </summary>
    public HSSFWorkbook Load(string fileName)
    {
        string path = GetPath(fileName);
        if (Storage.Exists(path))
        {
            return Storage.LoadWorkbook(path);
        }
        string template = System.Environment.ExpandEnvironmentVariables(TemplateFileSource.ToString());
        if (!string.IsNullOrWhiteSpace(template) && Storage.Exists(template))
        {
            return Storage.LoadWorkbook(template);
        }
        return new HSSFWorkbook();
    }

    public void Save(HSSFWorkbook workbook, string fileName) => Storage.UploadFile(workbook, true, GetPath(fileName));

    private string GetPath(string fileName)
    {
        State.FileName = fileName;
        return System.IO.Path.Combine(System.Environment.ExpandEnvironmentVariables(Storage.Directory()), fileName);
    }
}
