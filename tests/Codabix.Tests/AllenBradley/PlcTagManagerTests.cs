extern alias AllenBradley;

namespace Codabix.Tests.AllenBradley;

using ConnectionStringBuilder = AllenBradley::ConnectionStringBuilder;
using ControllerFamily = AllenBradley::ControllerFamily;
using PlcTagManager = AllenBradley::PlcTagManager;

/// <summary>
/// The Allen-Bradley plugin's tag manager (libplctag calls) over the libplctag stand-in: tags are written, read back by
/// a new tag of the same name, and a tag of a known name with another element size is refused.
/// </summary>
public class PlcTagManagerTests
{
    private static ConnectionStringBuilder Tag(string name, int elementSize, int elementCount) =>
        new("127.0.0.1", "1,0", ControllerFamily.Logix, name, 5000, 5000, 0, elementSize, elementCount);

    [Fact]
    public void DintAndRealArray_WrittenAndReadBack()
    {
        var name = "Dint" + Guid.NewGuid().ToString("N");
        using var manager = new PlcTagManager();
        var dint = Tag(name, 4, 1);
        var reals = Tag("Reals" + name, 4, 4);
        manager.AddTag(dint, 0);
        manager.AddTag(reals, 0);
        manager.SetValue(dint, CodabixTypeCode.Int32, 0, -42);
        for (var i = 0; i < 4; i++)
            manager.SetValue(reals, CodabixTypeCode.Single, 4 * i, i + 0.5f);
        manager.WriteTag(dint, 0);
        manager.WriteTag(reals, 0);
        manager.WaitForPendingTags(5000);

        var dintAgain = Tag(name, 4, 1);
        var realsAgain = Tag("Reals" + name, 4, 4);
        manager.AddTag(dintAgain, 0);
        manager.AddTag(realsAgain, 0);
        manager.InitializeTag(dintAgain, 0);
        manager.InitializeTag(realsAgain, 0);
        manager.WaitForPendingTags(5000);
        manager.CheckTag(dintAgain);

        Assert.Equal(-42, manager.GetValue(dintAgain, CodabixTypeCode.Int32, 0));
        Assert.Equal(new object[] { 0.5f, 1.5f, 2.5f, 3.5f }, Enumerable.Range(0, 4).Select(i => manager.GetValue(realsAgain, CodabixTypeCode.Single, 4 * i)));
        Assert.Contains("Name=" + name, dint.ToString());
        Assert.Contains("Path=1,0", dint.ToString());
    }

    [Fact]
    public void Mistakes_AnotherElementSize_AnOffsetOutsideTheTag_AMicro800WithACipPath()
    {
        var name = "Int" + Guid.NewGuid().ToString("N");
        using var manager = new PlcTagManager();
        manager.AddTag(Tag(name, 4, 1), 0);

        var error = Assert.Throws<InvalidOperationException>(() => manager.AddTag(Tag(name, 2, 1), 0));
        Assert.Contains("BAD_SIZE", error.Message);
        var tag = Tag(name, 4, 1);
        manager.AddTag(tag, 0);
        Assert.Throws<InvalidOperationException>(() => manager.SetValue(tag, CodabixTypeCode.Int32, 4, 1));
        Assert.Throws<ArgumentException>(() => new ConnectionStringBuilder("127.0.0.1", "1,0", ControllerFamily.Micro800, name, 5000, 5000));
    }
}
