/*
 * Storage contract for NPOI HSSF workbooks. Host, directory and password are get/set method pairs,
 * and the members also include a MemoryStream Buffer plus existence, size, open, download, load
 * and upload calls.
 */
using System;
using System.IO;
using NPOI.HSSF.UserModel;

interface IWorkbookStorage
{
    string Host();

    void Host( string value );

    string Directory();

    void Directory( string value );

    string Password();

    void Password( string value );

    MemoryStream Buffer { get; set; }

    bool Exists( string filePath );

    long Size();

    void Open( string filePath );

    void DownloadFile( string remotePath, string localPath );

    HSSFWorkbook LoadWorkbook( string remotePath );

    void UploadFile( HSSFWorkbook book, bool saveExcel, string path );
}
