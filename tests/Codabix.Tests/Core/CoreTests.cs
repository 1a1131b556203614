using System.Globalization;
using Codabix;
using Codabix.Configuration;
using Codabix.Security;

namespace Codabix.Tests.Core;

public class CodabixConvertTests
{
    [Fact]
    public void ChangeType_ConvertsStringsNumbersAndTimesToTheTypeCode()
    {
        Assert.Equal(13, CodabixConvert.ChangeType("12.6", CodabixTypeCode.Int32));
        Assert.Equal((byte)7, CodabixConvert.ChangeType(7L, CodabixTypeCode.Byte));
        Assert.Equal(true, CodabixConvert.ChangeType("1", CodabixTypeCode.Boolean));
        Assert.Equal("1.5", CodabixConvert.ChangeType(1.5, CodabixTypeCode.String));
        Assert.Equal(TimeSpan.FromMilliseconds(1500), CodabixConvert.ChangeType(1500, CodabixTypeCode.TimeSpan));

        var time = (DateTime)CodabixConvert.ChangeType("2024-05-01T10:00:00+02:00", CodabixTypeCode.DateTime)!;
        Assert.Equal(new DateTime(2024, 5, 1, 8, 0, 0, DateTimeKind.Utc), time);
        Assert.Equal(DateTimeKind.Utc, time.Kind);

        Assert.Null(CodabixConvert.ChangeType(null, CodabixTypeCode.Int32));
    }

    [Fact]
    public void ChangeType_RefusesValuesOutOfRangeOrOfAnotherKind()
    {
        Assert.Throws<OverflowException>(() => CodabixConvert.ChangeType(300, CodabixTypeCode.Byte));
        Assert.Throws<FormatException>(() => CodabixConvert.ChangeType("abc", CodabixTypeCode.Int32));
        Assert.Throws<InvalidCastException>(() => CodabixConvert.ChangeType(12, CodabixTypeCode.Blob));
    }
}

public class CodabixTypeTests
{
    private static CodabixType CreatePointType() => new CodabixType(
        4711, "Point", "Point", string.Empty, "Point", CodabixTypeCode.Object,
        fields: new[]
        {
            new CodabixTypeField("X", "X", string.Empty, CodabixType.GetType(CodabixTypeCode.Int32)),
            new CodabixTypeField("Label", "Label", string.Empty, CodabixType.GetType(CodabixTypeCode.String)),
        });

    [Fact]
    public void UserStructType_IsFormattedAndParsedBack()
    {
        var type = CreatePointType();
        var point = new CodabixObject(type) { ["X"] = 42, ["Label"] = "a,b\\c" };

        string text = CodabixSerializer.Serialize(point, type);
        var parsed = (CodabixObject)CodabixSerializer.Deserialize(text, type)!;

        Assert.Equal(42, parsed["X"]);
        Assert.Equal("a,b\\c", parsed["Label"]);
        Assert.True(type.IsStruct);
    }

    [Fact]
    public void SystemTypes_RoundTripArraysAndBlobs()
    {
        var intArray = CodabixType.GetType(CodabixTypeCode.Int32, true);
        var array = (ICodabixArray)CodabixSerializer.Deserialize(CodabixSerializer.Serialize(new CodabixArray<int>(new[] { 1, -2, 3 }), intArray), intArray)!;
        Assert.Equal(new object[] { 1, -2, 3 }, ((IEnumerable<object>)array).ToArray());

        var blobType = CodabixType.GetType(CodabixTypeCode.Blob);
        var blob = (CodabixBlob)CodabixSerializer.Deserialize(CodabixSerializer.Serialize(new CodabixBlob(new byte[] { 1, 2, 3 }, "text/plain", "f.txt"), blobType), blobType)!;
        Assert.Equal(new byte[] { 1, 2, 3 }, blob.ToArray());
        Assert.Equal("text/plain", blob.MediaType);
        Assert.Equal("f.txt", blob.FileName);

        // a media type with parameters keeps its "; charset=..." and the file name stays apart from it
        var textBlob = (CodabixBlob)CodabixSerializer.Deserialize(CodabixSerializer.Serialize(new CodabixBlob(new byte[] { 4, 5 }, "text/plain; charset=utf-8", "f.txt"), blobType), blobType)!;
        Assert.Equal(new byte[] { 4, 5 }, textBlob.ToArray());
        Assert.Equal(("text/plain; charset=utf-8", "f.txt"), (textBlob.MediaType, textBlob.FileName));
    }
}

public class CodabixNodeIdentifierTests
{
    [Fact]
    public void Paths_AreEqualOnlyWhenTheirElementsAre()
    {
        Assert.Equal(CodabixNodeQueryIdentifier.Parse("/Nodes/A"), new CodabixNodeQueryIdentifier(new CodabixNodePath("/Nodes/A")));
        Assert.NotEqual(CodabixNodeQueryIdentifier.Parse("/Nodes/A"), CodabixNodeQueryIdentifier.Parse("/Nodes/B"));
        Assert.Equal(CodabixNodeQueryIdentifier.Parse("/Nodes/A").GetHashCode(), ((CodabixNodeQueryIdentifier)"/Nodes/A").GetHashCode());
        Assert.True(new CodabixNodePath("/Nodes/A").IsAbsolute);
        Assert.False(new CodabixNodePath("Nodes", "A").IsAbsolute);
    }

    [Fact]
    public void VirtualIdentifiers_CompareByTheirElements()
    {
        var a = new CodabixNodeQueryIdentifier(new List<long> { 1, 2, 3 });
        var b = new CodabixNodeQueryIdentifier(new[] { 1L, 2L, 3L }.Select(x => x));
        Assert.Equal(a, b);
        Assert.NotEqual(a, new CodabixNodeQueryIdentifier(new long[] { 1, 2 }));
        Assert.True(new CodabixNodeQueryIdentifier(new long[] { 1, 2 }) < a);
        Assert.Equal(new CodabixNodeQueryIdentifier(5), CodabixNodeQueryIdentifier.Parse("5"));
        Assert.Throws<FormatException>(() => CodabixNodeQueryIdentifier.Parse("not a path"));
    }
}

public class CodabixProjectSettingsTests
{
    [Fact]
    public void Settings_AreSavedAndLoadedBack_WithTheSqlPasswordEncrypted()
    {
        string directory = Directory.CreateTempSubdirectory("codabix-settings-").FullName;
        try
        {
            var settings = new CodabixProjectSettings(new CodabixPasswordSecurity(false));
            Assert.Equal(CodabixWebServerMode.Kestrel, settings.WebServerMode);
            settings.SqlPassword = "s3cret!";
            settings.HttpPort = 8181;
            CodabixProjectSettings.SaveToDirectory(directory, settings);

            string file = File.ReadAllText(CodabixProjectSettings.GetProjectSettingsFilePath(directory));
            Assert.DoesNotContain("s3cret!", file);
            Assert.True(File.Exists(Path.Combine(directory, CodabixPasswordSecurity.SettingsPasswordKeyFileName)));

            var loaded = CodabixProjectSettings.LoadFromDirectory(directory);
            Assert.Equal("s3cret!", loaded.SqlPassword);
            Assert.Equal(8181, loaded.HttpPort);
            Assert.Equal(CodabixWebServerMode.Kestrel, loaded.WebServerMode);
        }
        finally
        {
            Directory.Delete(directory, true);
        }
    }

    /// <summary>
    /// A project file written by hand whose binding listens at a DNS host name, with the HTTP.sys certificate's thumbprint
    /// as Windows shows it (upper case): the project loads with that binding.
    /// </summary>
    [Fact]
    public void Settings_WithABindingToADnsHostName_AreLoaded()
    {
        string directory = Directory.CreateTempSubdirectory("codabix-settings-").FullName;
        try
        {
            File.WriteAllText(CodabixProjectSettings.GetProjectSettingsFilePath(directory),
                "{\"serverSettings\":{\"httpPort\":null,\"httpSettings\":{\"useLocalPort\":false,\"bindings\":[{\"hostname\":\"codabix.example.com\",\"port\":8443,"
                + "\"https\":true,\"httpSysHttpsCertificateThumbprint\":\"3B1EFD3A66EA28B16697394703A72CA340A05BD5\",\"httpSysHttpsCertificateIsWebhostingStore\":false}]}}}");

            var binding = CodabixProjectSettings.LoadFromDirectory(directory).HttpBindingSettings.HttpBindings.Single();
            Assert.Equal(("codabix.example.com", false), (binding.Hostname, binding.HostnameIsIPAddress));
            Assert.Equal("3B1EFD3A66EA28B16697394703A72CA340A05BD5", binding.HttpSysHttpsCertificateThumbprint);
            Assert.Equal("https://codabix.example.com:8443/", binding.BindingURL);
        }
        finally
        {
            Directory.Delete(directory, true);
        }
    }
}

public class CodabixPasswordSecurityTests
{
    [Fact]
    public void EncryptedPassword_DecryptsOnlyWithTheSameKey()
    {
        var security = new CodabixPasswordSecurity(false);
        string encrypted = security.EncryptPassword("pa55word")!;

        Assert.NotEqual("pa55word", encrypted);
        Assert.Equal("pa55word", security.DecryptPassword(encrypted));
        Assert.Equal("pa55word", CodabixPasswordSecurity.LoadFromString(security.SaveToString())!.DecryptPassword(encrypted));

        var other = new CodabixPasswordSecurity(false);
        Assert.False(other.TryDecryptPassword(encrypted, out _));

        var tampered = Convert.FromBase64String(encrypted);
        tampered[^1] ^= 1;
        Assert.False(security.TryDecryptPassword(Convert.ToBase64String(tampered), out _));
    }
}
