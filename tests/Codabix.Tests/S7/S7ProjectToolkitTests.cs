using System.IO.Compression;
using System.Text;
using IPS7Lnk.Advanced;
using IPS7Lnk.Advanced.ProjectModel;
using IPS7Lnk.Advanced.ProjectModel.Storage;

namespace Codabix.Tests.S7;

/// <summary>
/// The IPS7Lnk toolkit (003) reads and writes PLC project files: a project it creates and saves (the XML store) loads back
/// from its file and from a project archive (.s7zip); a STEP 7 project is read from its directory's dBase tables.
/// </summary>
public class S7ProjectToolkitTests
{
    private static string NewDirectory()
    {
        string path = Path.Combine(Path.GetTempPath(), "codabix-s7project-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(path);
        return path;
    }

    // a project created on a new XML project file, with a device and its data block, saved there
    private static string SaveNewProject(string directory)
    {
        string path = Path.Combine(directory, "plant.xml");
        PlcProject project = PlcProject.Create(PlcProjectStore.Create(new PlcProjectStorage[] { new PlcProjectFile(path) }))!;
        project.Name = "Plant";
        var device = new SimaticDevice(new IPDeviceEndPoint("127.0.0.1", 0, 1), SimaticDeviceType.S71500) { Name = "Press" };
        device.Blocks.Add(new PlcBlockInfo(PlcOperand.DataBlock(7)));
        project.Devices.Add(device);
        project.Save(path);
        return path;
    }

    private static void AssertThePress(PlcProject project)
    {
        Assert.Equal("Plant", project.Name);
        var device = Assert.IsType<SimaticDevice>(Assert.Single(project.Devices));
        Assert.Equal("Press", device.Name);
        Assert.Equal(SimaticDeviceType.S71500, device.Type);
        var endPoint = Assert.IsType<IPDeviceEndPoint>(device.EndPoint);
        Assert.Equal(("127.0.0.1", 0, 1), (endPoint.Address, endPoint.Rack, endPoint.Slot));
        Assert.Equal(PlcOperand.DataBlock(7), Assert.Single(device.Blocks).Operand);
    }

    [Fact]
    public void ASavedProject_LoadsBackWithItsDevicesAndBlocks()
    {
        AssertThePress(PlcProject.Load(SaveNewProject(NewDirectory())));
    }

    [Fact]
    public void AProjectArchive_LoadsTheProjectItHolds()
    {
        string path = SaveNewProject(NewDirectory());
        using var archive = new MemoryStream();
        using (var zip = new ZipArchive(archive, ZipArchiveMode.Create, leaveOpen: true))
            zip.CreateEntryFromFile(path, "plant.xml");

        AssertThePress(PlcProject.LoadArchive(archive.ToArray()));
        AssertThePress(PlcProject.Load(archive.ToArray(), PlcProjectType.Step7ProjectV5));
    }

    [Fact]
    public void AFileOfNoProjectFormat_IsRefused()
    {
        string path = Path.Combine(NewDirectory(), "notes.txt");
        File.WriteAllText(path, "no project");

        Assert.Throws<FormatException>(() => PlcProject.Load(path));
        Assert.Throws<FileNotFoundException>(() => PlcProject.Load(path + ".missing"));
    }

    // a dBase table (a header, its field descriptors with their offsets in the record, the records)
    private static byte[] Table(string[] fields, params object[][] rows)
    {
        const int width = 20;
        using var stream = new MemoryStream();
        using var writer = new BinaryWriter(stream);
        writer.Write((byte)3);
        writer.Write(new byte[] { 126, 1, 1 });
        writer.Write(rows.Length);
        writer.Write((short)(32 + 32 * fields.Length + 1));
        writer.Write((short)(1 + width * fields.Length));
        writer.Write(new byte[20]);
        for (int i = 0; i < fields.Length; i++)
        {
            string[] field = fields[i].Split(':');
            writer.Write(Encoding.ASCII.GetBytes(field[0].PadRight(11, '\0')));
            writer.Write((byte)field[1][0]);
            writer.Write(1 + width * i);
            writer.Write((byte)width);
            writer.Write(new byte[15]);
        }
        writer.Write((byte)0x0D);
        foreach (object[] row in rows)
        {
            writer.Write((byte)' ');
            foreach (object value in row)
                writer.Write(Encoding.ASCII.GetBytes(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)!.PadLeft(width)));
        }
        writer.Write((byte)0x1A);
        return stream.ToArray();
    }

    [Fact]
    public void AStep7Project_MakesADeviceOfEachStation()
    {
        string directory = NewDirectory();
        File.WriteAllLines(Path.Combine(directory, "Line1.s7p"), new[] { "STEP 7", "Line1" });
        // the project's language: its code page
        Directory.CreateDirectory(Path.Combine(directory, "Global"));
        File.WriteAllText(Path.Combine(directory, "Global", "Language"), "65001");
        string stations = Path.Combine(directory, "hOmSave7", "S7HSTATX");
        Directory.CreateDirectory(stations);
        // the project's stations: an S7-300 and an S7-400, both belonging to the project
        File.WriteAllBytes(Path.Combine(stations, "HOBJECT1.DBF"), Table(
            new[] { "ID:N", "OBJTYP:N", "RELID:N", "RELTYP:N", "NAME:C" },
            new object[] { 1, 1314969, 0, 1122305, "Mixer" },
            new object[] { 2, 1314970, 0, 1122305, "Oven" }));

        PlcProject project = PlcProject.Load(Path.Combine(directory, "Line1.s7p"));

        Assert.Equal("Line1", project.Name);
        Assert.Equal(Encoding.UTF8.CodePage, project.Encoding.CodePage);
        Assert.Equal(new[] { ("Mixer", SimaticDeviceType.S7300), ("Oven", SimaticDeviceType.S7400) },
            project.Devices.Cast<SimaticDevice>().Select(device => (device.Name, device.Type)));
    }
}
