/*
 * Holds two small read-only data holders: event data that can carry a file name, an HSSF workbook
 * and a stream, and the last column and row indexes taken from an NPOI SpreadsheetVersion.
 */
using System;
using System.IO;
using Codabix;
using NPOI.HSSF.UserModel;
using NPOI.SS;
using NPOI.SS.UserModel;
using Renci.SshNet;

internal sealed class ExcelFileEventArgs : EventArgs {
    private readonly string? file;
    private readonly HSSFWorkbook? workBook;
    private readonly FileStream? stream;

    public ExcelFileEventArgs(string? file = null, HSSFWorkbook? workBook = null, FileStream? stream = null) {
        this.file = file;
        this.workBook = workBook;
        this.stream = stream;
    }
}

internal sealed class SheetLimits {
    private readonly int lastColumnIndex;
    private readonly int lastRowIndex;

    public SheetLimits(SpreadsheetVersion version) {
        lastColumnIndex = version.LastColumnIndex;
        lastRowIndex = version.LastRowIndex;
    }
}
