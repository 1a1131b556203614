using Codabix.Tests.Engine;
using Codabix.Tests.Plugin;
using NPOI.HSSF.UserModel;

namespace Codabix.Tests.Exchange;

/// <summary>
/// The Excel Exchange plugin's workbook storage and export as the channel's worker (NodeSyncChannel) uses them: a channel
/// runs only with a licence volume (none without a licence), so its pieces are driven directly. A range's "Browse Cells"
/// needs no worker: it runs in the running program.
/// </summary>
[Collection(EngineCollection.Name)]
public class ExcelExchangeTests
{
    /// <summary>
    /// The range method "Browse Cells" run as a node command on a region made as a user makes it (folders under Files,
    /// Sheets and Regions): an Area that is not a range is logged and creates nothing; a range gets a cell node per cell.
    /// </summary>
    [Fact]
    public async Task BrowseCells_CreatesACellNodePerCellOfTheArea()
    {
        using var host = new ProjectHost();
        host.Start();
        ICodabixNode region;
        using (var nodeLock = await host.GetService<ICodabixNodeService>().EnterLockAsync(CodabixNodeLockMode.Write))
        {
            ICodabixNode CreateFolder(ICodabixNode parent, string name) =>
                nodeLock.CreateNode(new CodabixNodeStructure { Name = name, ParentIdentifier = parent.Identifier, Type = CodabixNodeType.Folder });
            var channel = CreateFolder(nodeLock.FindNode("/Nodes/Exchange/Excel Exchange/Files")!, "Book");
            var sheet = CreateFolder(channel.FindNode(new[] { "Sheets" })!, "Plant");
            region = CreateFolder(sheet.FindNode(new[] { "Regions" })!, "Region");
        }

        async Task<string[]> BrowseCellsAsync(string area)
        {
            using var nodeLock = await host.GetService<ICodabixNodeService>().EnterLockAsync(CodabixNodeLockMode.Write);
            Assert.All(nodeLock.WriteNodeValues(new CodabixWriteNodeValueTuple(region.FindNode(new[] { "Area" })!, new CodabixNodeValue(area))), status => Assert.False(status?.IsBad()));
            await nodeLock.ExecuteNodeCommandsAsync(region.FindNode(new[] { "BrowseCells" })!.Identifier, Array.Empty<CodabixNodeArgument>(), Array.Empty<CodabixNodeArgument>())
                .WaitAsync(TimeSpan.FromSeconds(20));
            return region.FindNode(new[] { "Cells" })!.Children.Select(cell => cell.Name + "=" + cell.Path).ToArray();
        }

        Assert.Empty(await BrowseCellsAsync("A1:B2:C3"));
        Assert.Contains("Area not set|'A1:B2:C3'", host.ReadServiceLog());
        Assert.Equal(new[] { "A1=A1", "B1=B1", "A2=A2", "B2=B2" }, await BrowseCellsAsync("A1:B2"));
    }

    [Fact]
    public void Exporter_StartsANewFileFromTheTemplate_SavesIt_AndLoadsTheSavedCellsBack()
    {
        var directory = Directory.CreateTempSubdirectory("codabix-excel-").FullName;
        try
        {
            var template = new HSSFWorkbook();
            template.CreateSheet("Plant").CreateRow(0).CreateCell(0).SetCellValue("Temperature");
            using (var stream = File.Create(Path.Combine(directory, "template.xls")))
                template.Write(stream);
            var exporter = new ExcelExporter(new LocalExcelWriter("", directory, "book.xls"), CodabixNodeQueryExpression.Parse(Path.Combine(directory, "template.xls")));

            var book = exporter.Load("book.xls");
            book.GetSheet("Plant").GetRow(0).CreateCell(1).SetCellValue(21.5);
            exporter.Save(book, "book.xls");
            book.GetSheet("Plant").GetRow(0).GetCell(1).SetCellValue(0);

            var saved = exporter.Load("book.xls").GetSheet("Plant").GetRow(0);
            Assert.Equal(("Temperature", 21.5), (saved.GetCell(0).StringCellValue, saved.GetCell(1).NumericCellValue));
        }
        finally
        {
            Directory.Delete(directory, true);
        }
    }

    [SshFact]
    public void SftpStorage_SavesTheWorkbook_AndScpStorage_LoadsIt()
    {
        var (host, port, user, password) = CsvExchangeTests.SshServer!.Value;
        var name = "excel-" + Guid.NewGuid().ToString("N")[..8] + ".xls";
        using var sftp = new SftpSource(host + ":" + port, user, password);
        using var scp = new ScpSource(host + ":" + port, user, password);
        sftp.Initialize();
        scp.Initialize();
        var book = new HSSFWorkbook();
        book.CreateSheet("Plant").CreateRow(0).CreateCell(0).SetCellValue(7);

        new ExcelExporter(new ConfiguredRecord(sftp, "", "", name), CodabixNodeQueryExpression.Parse("template.xls")).Save(book, name);
        var storage = new ScpExcelWriter(scp, "", "", name);

        Assert.Equal((true, false), (storage.Exists(name), storage.Exists("missing-" + name)));
        Assert.Equal(7, storage.LoadWorkbook(name).GetSheet("Plant").GetRow(0).GetCell(0).NumericCellValue);
    }

    [Fact]
    public void Worker_WritesANodeValueIntoItsCell_AndReadsTheCellsIntoTheNodes()
    {
        var directory = Directory.CreateTempSubdirectory("codabix-excel-").FullName;
        var tree = new NodeTreeStandIn();
        var channel = new ExcelChannel();
        channel.Binding.Bind(tree.EntityService, tree.Add("/Nodes/Book", CodabixTypeCode.String).Proxy);
        var sheet = new ExcelSheetEntity(Guid.NewGuid());
        channel.Sheets.Add(sheet);
        sheet.Binding.Bind(tree.EntityService, tree.Add("/Nodes/Book/Plant", CodabixTypeCode.String).Proxy);
        NodeTreeStandIn.Node AddCell(string name, CodabixTypeCode type)
        {
            var cell = new CellEntity(Guid.NewGuid());
            sheet.Cells.Add(cell);
            var node = tree.Add("/Nodes/Book/Plant/" + name, type);
            cell.Binding.Bind(tree.EntityService, node.Proxy);
            return node;
        }
        var (a1, b2) = (AddCell("A1", CodabixTypeCode.Double), AddCell("B2", CodabixTypeCode.String));
        var worker = new NodeSyncChannel(tree.NodeService, new NodeServiceProvider(tree.NodeService),
            new ExcelExporter(new LocalExcelWriter("", directory, "Sample.xls"), CodabixNodeQueryExpression.Parse("template.xls")), channel);
        worker.InitFileTrigger();
        try
        {
            var statuses = Assert.Single(a1.Writers).WriteValuesAsync(new[] { new CodabixWriteNodeValueTuple(a1.Proxy, new CodabixNodeValue(21.5)) });
            Assert.True(statuses.Wait(TimeSpan.FromSeconds(10)));
            Assert.Null(Assert.Single(statuses.Result));
            HSSFWorkbook book;
            using (var stream = File.OpenRead(Path.Combine(directory, "Sample.xls")))
                book = new HSSFWorkbook(stream);
            Assert.Equal(21.5, book.GetSheet("Plant").GetRow(0).GetCell(0).NumericCellValue);

            book.GetSheet("Plant").CreateRow(1).CreateCell(1).SetCellValue("changed");
            using (var stream = File.Create(Path.Combine(directory, "Sample.xls")))
                book.Write(stream);
            Assert.True(worker.TriggerDirectRead().Wait(TimeSpan.FromSeconds(10)));
            Assert.Equal((21.5, "changed"), (a1.Value?.Value, b2.Value?.Value));
        }
        finally
        {
            worker.DisableFileTrigger();
            worker.DisableRemoteMonitor();
            Directory.Delete(directory, true);
        }
    }
}
