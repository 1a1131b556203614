/*
 * Settings of an Excel exchange channel, grouped into the Excel file and the file storage, each
 * stored under its own key through the base class's GetValue and SetValue. The CodabixEntity
 * attribute supplies each setting's display order and default, and the getter supplies its own
 * fallback.
 */
using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Device;
using Codabix.ExcelExchangePlugin;

[CodabixEntityResources(typeof(Resources))]
sealed class ExcelExchangeSettings : CodabixDeviceChannelSettings
{
    #region Excel type

    /// <summary>
    /// The getter falls back to null, while the attribute's default is the empty string, so callers
    /// may see either.
    /// </summary>
    [CodabixEntity(Order = 10, DefaultValue = "")]
    public string TemplateFile
    {
        get => GetValue( "TemplateFile", null as string );
        set => SetValue( "TemplateFile", value );
    }

    /// <summary>
    /// The %CodabixProjectDir% placeholder is stored as written; nothing here expands it.
    /// </summary>
    [CodabixEntity(Order = 20, DefaultValue = "%CodabixProjectDir%/userdata/")]
    public string SavePath
    {
        get => GetValue( "SavePath", null as string );
        set => SetValue( "SavePath", value );
    }

    [CodabixEntity(Order = 30, DefaultValue = "Sample.xls")]
    public string FileName
    {
        get => GetValue( "FileName", null as string );
        set => SetValue( "FileName", value );
    }

    [CodabixEntity(Order = 50, DefaultValue = false)]
    public bool OverrideFile
    {
        get => GetValue( "OverrideFile", false );
        set => SetValue( "OverrideFile", value );
    }

    /// <summary>
    /// This flag and OverrideFile are separate keys, and nothing here stops both being true.
    /// </summary>
    [CodabixEntity(Order = 60, DefaultValue = false)]
    public bool CreateNewFile
    {
        get => GetValue( "CreateNewFile", false );
        set => SetValue( "CreateNewFile", value );
    }

    #endregion

    #region Common settings

    /// <summary>
    /// Because FileStorageType.Drive equals Local, a channel set to Drive reads back as Local.
    /// </summary>
    [CodabixEntity(Order = 80, DefaultValue = FileStorageType.Local)]
    public FileStorageType StorageType
    {
        get => GetValue( "StorageType", FileStorageType.Local );
        set => SetValue( "StorageType", value );
    }

    [CodabixEntity( Order = 90, DefaultValue = "" )]
    public string Server
    {
        get => GetValue( "Server", default( string ) );
        set => SetValue( "Server", value );
    }

    [CodabixEntity( Order = 100, DefaultValue = "" )]
    public string Username
    {
        get => GetValue( "Username", default( string ) );
        set => SetValue( "Username", value );
    }

    /// <summary>
    /// The value type provider marks this value as a password, but it is stored through the same
    /// SetValue as the other settings.
    /// </summary>
    [CodabixEntity( Order = 110, DefaultValue = "" )]
    [CodabixEntityValueType( typeof( CodabixEntityPasswordValueTypeProvider ) )]
    public string Password
    {
        get => GetValue( "Password", default( string ) );
        set => SetValue( "Password", value );
    }

    #endregion
}
