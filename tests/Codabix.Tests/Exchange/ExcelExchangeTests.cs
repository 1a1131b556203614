using Codabix.EntityModel;
using Codabix.Tests.Engine;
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
        // the engine's logger queues its messages and writes them on its own thread
        Assert.True(SpinWait.SpinUntil(() => host.ReadServiceLog().Contains("Area not set|'A1:B2:C3'"), TimeSpan.FromSeconds(10)), host.ReadServiceLog());
        Assert.Equal(new[] { "A1=A1", "B1=B1", "A2=A2", "B2=B2" }, await BrowseCellsAsync("A1:B2"));
        // an area whose start is after its end takes its start cell (here there already) and creates nothing more
        Assert.Equal(new[] { "A1=A1", "B1=B1", "A2=A2", "B2=B2" }, await BrowseCellsAsync("B2:A1"));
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

    /// <summary>
    /// The channel's worker (NodeSyncChannel, as a licensed channel's StartCore makes it) in the running program, on a channel
    /// made as a user makes it (folders under Files and Sheets, cell nodes under the sheet's Cells): a value written to a
    /// cell node goes into its cell of the .xls file, and a read from the device brings the file's cells into the nodes.
    /// </summary>
    [Fact]
    public async Task Worker_WritesANodeValueIntoItsCell_AndReadsTheCellsIntoTheNodes()
    {
        using var host = CsvExchangeTests.StartProject();
        var directory = Directory.CreateDirectory(Path.Combine(host.Directory, "userdata")).FullName;
        ICodabixNode a1, b2;
        using (var nodeLock = await host.GetService<ICodabixNodeService>().EnterLockAsync(CodabixNodeLockMode.Write))
        {
            ICodabixNode Create(ICodabixNode parent, string name, CodabixNodeType type, CodabixTypeCode? valueType = null) => nodeLock.CreateNode(new CodabixNodeStructure
            {
                Name = name, ParentIdentifier = parent.Identifier, Type = type, Path = valueType == null ? null : name,
                ValueType = valueType == null ? null : CodabixType.GetType(valueType.Value),
            });
            var sheet = Create(Create(nodeLock.FindNode("/Nodes/Exchange/Excel Exchange/Files")!, "Book", CodabixNodeType.Folder).FindNode(new[] { "Sheets" })!, "Plant", CodabixNodeType.Folder);
            (a1, b2) = (Create(sheet.FindNode(new[] { "Cells" })!, "A1", CodabixNodeType.Cell, CodabixTypeCode.Double), Create(sheet.FindNode(new[] { "Cells" })!, "B2", CodabixNodeType.Cell, CodabixTypeCode.String));
        }

        var exchange = ((ICodabixEntityService)host.GetService<ICodabixExchangeService>()).GetEntities().Single(e => e.GetType().Name == "ExcelExchange");
        var channel = ((IEnumerable<object>)ProjectHost.Get(exchange, "Channels")).Single();
        var assembly = channel.GetType().Assembly;
        object New(string type, params object?[] arguments) => Activator.CreateInstance(assembly.GetType(type)!, arguments)!;
        var nodeService = host.GetService<ICodabixNodeService>();
        object worker;
        using (((ICodabixEntity)channel).Binding.Service!.LockWrite())
        {
            ProjectHost.Invoke(ProjectHost.Get(channel, "Sheets"), "Load");
            worker = New("NodeSyncChannel", nodeService, New("NodeServiceProvider", nodeService),
                New("ExcelExporter", New("LocalExcelWriter", "", directory, "Sample.xls"), CodabixNodeQueryExpression.Parse("template.xls")), channel, null);
            ProjectHost.Invoke(worker, "InitFileTrigger");
        }

        try
        {
            Assert.Equal("Good", (await host.WriteValueAsync(a1, 21.5))?.ToString() ?? "Good");
            HSSFWorkbook book;
            using (var stream = File.OpenRead(Path.Combine(directory, "Sample.xls")))
                book = new HSSFWorkbook(stream);
            Assert.Equal(21.5, book.GetSheet("Plant").GetRow(0).GetCell(0).NumericCellValue);

            book.GetSheet("Plant").CreateRow(1).CreateCell(1).SetCellValue("changed");
            using (var stream = File.Create(Path.Combine(directory, "Sample.xls")))
                book.Write(stream);
            Assert.Equal(new object[] { 21.5, "changed" }, (await host.ReadValuesAsync(a1, b2)).Select(v => v.Value));
        }
        finally
        {
            // as the channel's PrepareStopCore (under the engine's lock) and StopCore stop it
            using (((ICodabixEntity)channel).Binding.Service!.LockWrite())
                ProjectHost.Invoke(worker, "DisableFileTrigger");
            ProjectHost.Invoke(worker, "DisableRemoteMonitor");
        }
    }
}
