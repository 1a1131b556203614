/*
 * Holds the settings of one project, which are read from and written to a JSON settings file in
 * the project folder, and makes one instance available as a read-only process-wide singleton. The
 * constructor fills in platform-dependent defaults. Read then layers values from a
 * CodabixSettingsJData over them key by key, and Write emits the structured layout. Read also
 * understands a flat layout that uses 'server_' and 'sql_' key prefixes. Secrets such as the SQL
 * password, file-share passwords and Kestrel certificate data pass through the
 * CodabixPasswordSecurity given at construction. InitializeSingletonProjectSettings loads a
 * directory, freezes that instance so its setters, Apply and Read throw, and then publishes it
 * through Instance.
 */
using System.Net;
using System.Runtime.InteropServices;
using Codabix.Environment;
using Codabix.Security;
using Lorvirix;

namespace Codabix.Configuration;

public class CodabixProjectSettings : CodabixSettings
{
    public const string ProjectSettingsFileExtension = ".cbxproj";
    /// <summary>
    /// GetProjectSettingsFilePath joins this name to a directory, so the settings always live in
    /// project.cbxproj at the project root.
    /// </summary>
    public const string ProjectSettingsFileName = "project" + ProjectSettingsFileExtension;

    public const string PluginsFolderName = "plugins";
    public const string UserdataFolderName = "userdata";
    public const string WebfilesFolderName = "webfiles";
    public const string DashboardFolderName = "dashboard";
    public const string CodabixDashboardsFolderName = "dashboards";
    public const string LogfilesFolderName = "log";

    /// <summary>
    /// These display names are returned by GetWebServerModeDispayName and embedded in the
    /// ValidateForStartUp error message.
    /// </summary>
    public const string WebServerModeHttpSysDisplayName = "Windows HTTP Server API";
    public const string WebServerModeKestrelDisplayName = "Embedded (Kestrel)";

    // RUNTIME SINGLETON

    private static volatile CodabixProjectSettings? s_instance;
    /// <summary>
    /// Per-instance read-only flag. Only InitializeSingletonProjectSettings sets it, on the
    /// instance it publishes; after that, ThrowIfReadOnly makes every setter, Apply and Read throw.
    /// Clones and all other instances keep it false.
    /// </summary>
    private bool s_instanceInitialized;

    // INSTANCE

    // --- internal properties

    private string? _projectDirectory;
    /// <summary>
    /// Encrypts and decrypts the SQL password, the file credential passwords and the Kestrel
    /// certificate data. The constructor rejects one whose key supports associated data, and
    /// SaveToDirectory stores it next to the settings file.
    /// </summary>
    private CodabixPasswordSecurity _passwordSecurity;

    // --- project settings

    private string _projectName;
    private CodabixDatabaseMode _databaseMode;
    private CodabixAccessSecurity _accessSecurity;
    private CodabixLogLevel _logLevel;
    private int? _logFileRetentionDays;
    private CodabixUpdateDbMode _updateDbMode;
    private CodabixHistoryValueMode _historyValueMode;

    /// <summary>
    /// The default of 100,000 holds until the setter, Apply or a 'historyBufferCapacity' key in
    /// Read changes it.
    /// </summary>
    private int _historyBufferCapacity = 100_000;
    private CodabixWebServerMode _webServerMode;
    private int? _httpPort;
    private CodabixHttpBindingSettings _httpBindingSettings;
    private bool _serveStaticWebfiles;
    private string _customHttpRedirectUrl;
    private IReadOnlyList<string> _contentSecurityPolicyFrameAncestorSources;
    private string _sqlHostname;
    private int? _sqlPort;
    private bool _sqlUseSsl;
    private string _sqlDatabaseName;

    /// <summary>
    /// Starts empty rather than null, and Read maps a null JSON value back to empty.
    /// </summary>
    private string _sqlHistoryDatabaseName = string.Empty;
    private string _sqlUsername;
    private string _sqlPassword;
    private bool _forceGarbageCollection;

    // ---

    public CodabixProjectSettings(CodabixPasswordSecurity passwordSecurity)
    {
        // Checked first, so a rejected security object never ends up in an instance. The fallback
        // in LoadFromDirectory creates one with associated data switched off, which passes this
        // check.
        if (passwordSecurity.KeySupportsAssociatedData)
            throw new InvalidOperationException("The password security must not support associated data to be used in a project settings.");

        _passwordSecurity = passwordSecurity;

        // Defaults that stand until Read or a setter overrides them: Kestrel on port 8181, static
        // web files served, no redirect URL and no frame-ancestor sources.
        _webServerMode = CodabixWebServerMode.Kestrel;
        _httpPort = 8181;
        _serveStaticWebfiles = true;
        _customHttpRedirectUrl = string.Empty;
        _contentSecurityPolicyFrameAncestorSources = Array.Empty<string>();

        _accessSecurity = new CodabixAccessSecurity(CodabixFileAccessLevel.Normal);

        _logFileRetentionDays = 30;
        _historyValueMode = CodabixHistoryValueMode.Default;

        _sqlHostname = "localhost";

        // The binding defaults depend on the platform; the flag passed is true on every system
        // other than Windows.
        bool isNonWindowsPlatform = !OperatingSystem.IsWindows();
        _httpBindingSettings = new(isNonWindowsPlatform);

        // On Linux running on 32- or 64-bit ARM, the defaults log only errors and use the
        // restricted update mode. Every other platform falls through to Info and Normal.
        if (OperatingSystem.IsLinux() && RuntimeInformation.ProcessArchitecture
            is Architecture.Arm
            or Architecture.Arm64)
        {

            _logLevel = CodabixLogLevel.Error;
            _updateDbMode = CodabixUpdateDbMode.Restricted;

            // Leaves early so that the general defaults below do not overwrite the ARM values.
            return;
        }

        // go on default settings

        _logLevel = CodabixLogLevel.Info;
        _updateDbMode = CodabixUpdateDbMode.Normal;
    }

    // runtime singleton

    public static CodabixProjectSettings Instance
    {
        get
        {
            // Null until InitializeSingletonProjectSettings has run. The volatile read pairs with
            // the volatile write at the end of that method, so the fields set before publishing
            // are visible here.
            if (s_instance == null)
                throw new InvalidOperationException("The singleton CodabixProjectSettings instance has not been initialized yet.");

            return s_instance;
        }
    }

    /// <summary>
    /// Goes through Instance, so it throws the same exception before initialisation. Afterwards it
    /// returns the directory passed to InitializeSingletonProjectSettings, which that method has
    /// already checked is neither null nor empty.
    /// </summary>
    public static string InstanceProjectDirectory => Instance._projectDirectory!;

    /// <summary>
    /// True only on Windows when CodabixOSEnvironment does not report a version below Windows 10
    /// 1607. ValidateForStartUp rejects the HTTP.sys mode whenever this is false.
    /// </summary>
    public static bool CanUseWebServerModeHttpSys => OperatingSystem.IsWindows() && !CodabixOSEnvironment.IsLowerThanWindows10Version1607;

    // non-stored properties

    public CodabixPasswordSecurity PasswordSecurity => _passwordSecurity;

    // stored properties

    public string ProjectName
    {
        get => _projectName;
        set
        {
            // Every stored-property setter makes this call before assigning, so the published
            // singleton cannot be changed through its properties. The values themselves are not
            // checked here.
            ThrowIfReadOnly();

            _projectName = value;
        }
    }

    public CodabixDatabaseMode DatabaseMode
    {
        get => _databaseMode;
        set
        {
            ThrowIfReadOnly();

            _databaseMode = value;
        }
    }

    public CodabixAccessSecurity AccessSecurity
    {
        get => _accessSecurity;
        set
        {
            ThrowIfReadOnly();

            _accessSecurity = value;
        }
    }

    public CodabixLogLevel LogLevel
    {
        get => _logLevel;
        set
        {
            ThrowIfReadOnly();

            _logLevel = value;
        }
    }

    public int? LogFileRetentionDays
    {
        get => _logFileRetentionDays;
        set
        {
            ThrowIfReadOnly();

            _logFileRetentionDays = value;
        }
    }

    public CodabixUpdateDbMode UpdateDbMode
    {
        get => _updateDbMode;
        set
        {
            ThrowIfReadOnly();

            _updateDbMode = value;
        }
    }

    public CodabixHistoryValueMode HistoryValueMode
    {
        get => _historyValueMode;
        set
        {
            ThrowIfReadOnly();

            _historyValueMode = value;
        }
    }

    public CodabixWebServerMode WebServerMode
    {
        get => _webServerMode;
        set
        {
            ThrowIfReadOnly();

            _webServerMode = value;
        }
    }

    public CodabixHttpBindingSettings HttpBindingSettings
    {
        get => _httpBindingSettings;
        set
        {
            ThrowIfReadOnly();

            _httpBindingSettings = value;
        }
    }

    public int? HttpPort
    {
        get => _httpPort;
        set
        {
            // Any value is accepted here, including null or an out-of-range number;
            // ValidateForStartUp rejects ports outside 1 to 65535.
            ThrowIfReadOnly();

            _httpPort = value;
        }
    }

    public bool ServeStaticWebfiles
    {
        get => _serveStaticWebfiles;
        set
        {
            ThrowIfReadOnly();

            _serveStaticWebfiles = value;
        }
    }

    public string CustomHttpRedirectUrl
    {
        get => _customHttpRedirectUrl;
        set
        {
            ThrowIfReadOnly();

            _customHttpRedirectUrl = value;
        }
    }

    public IReadOnlyList<string> ContentSecurityPolicyFrameAncestorSources
    {
        get => _contentSecurityPolicyFrameAncestorSources;
        set
        {
            ThrowIfReadOnly();

            // The list is stored as given, and ValidateForStartUp checks the characters of each
            // entry.
            _contentSecurityPolicyFrameAncestorSources = value;
        }
    }

    public string SqlDatabaseName
    {
        get => _sqlDatabaseName;
        set
        {
            ThrowIfReadOnly();

            _sqlDatabaseName = value;
        }
    }

    /// <summary>
    /// The name of the SQL database that holds the history values; empty means the main database (<see cref="SqlDatabaseName"/>).
    /// </summary>
    /// <summary>
    /// The number of history values that may wait in memory to be written to the history database.
    /// </summary>
    public int HistoryBufferCapacity
    {
        get => _historyBufferCapacity;
        set
        {
            ThrowIfReadOnly();

            _historyBufferCapacity = value;
        }
    }

    public string SqlHistoryDatabaseName
    {
        get => _sqlHistoryDatabaseName;
        set
        {
            ThrowIfReadOnly();

            _sqlHistoryDatabaseName = value;
        }
    }

    public string SqlHostname
    {
        get => _sqlHostname;
        set
        {
            ThrowIfReadOnly();

            _sqlHostname = value;
        }
    }

    public string SqlPassword
    {
        get => _sqlPassword;
        set
        {
            ThrowIfReadOnly();

            _sqlPassword = value;
        }
    }

    public int? SqlPort
    {
        get => _sqlPort;
        set
        {
            ThrowIfReadOnly();

            _sqlPort = value;
        }
    }

    public bool SqlUseSsl
    {
        get => _sqlUseSsl;
        set
        {
            ThrowIfReadOnly();

            _sqlUseSsl = value;
        }
    }

    public string SqlUsername
    {
        get => _sqlUsername;
        set
        {
            ThrowIfReadOnly();

            _sqlUsername = value;
        }
    }

    public bool ForceGarbageCollection
    {
        get => _forceGarbageCollection;
        set
        {
            ThrowIfReadOnly();

            _forceGarbageCollection = value;
        }
    }

    /// <summary>
    /// True when context-sensitive resource access is allowed, when the file access level is above
    /// Database, or when it is above None and at least one permission grants Full read or write.
    /// Example: level None with a Full permission gives false, because the third test requires a
    /// level above None.
    /// </summary>
    public bool IsDangerous
        => AccessSecurity.AllowContextSensitiveResourceAccess
            || AccessSecurity.FileAccessLevel > CodabixFileAccessLevel.Database
            || (AccessSecurity.FileAccessLevel > CodabixFileAccessLevel.None && AccessSecurity.FileAccessPermissions.Any(p => p.ReadAccess == CodabixFileAccess.Full || p.WriteAccess == CodabixFileAccess.Full));

    // OVERRIDE

    public override void Apply(CodabixSettings settings)
    {
        // Anything that is not a CodabixProjectSettings gives null here. After the null and
        // read-only checks the copy below is then skipped, and nothing changes.
        var projectSettings = settings as CodabixProjectSettings;
        Guard.DenyNull(settings);

        // A frozen singleton cannot be overwritten through Apply either.
        ThrowIfReadOnly();

        var content = projectSettings;
        if (content != null)
        {
            // Copies field by field. The project directory and the read-only flag are not copied,
            // so the target keeps its own.
            _passwordSecurity = content._passwordSecurity;

            _projectName = content._projectName;
            _databaseMode = content._databaseMode;
            _accessSecurity = content._accessSecurity;

            _logLevel = content._logLevel;
            _logFileRetentionDays = content._logFileRetentionDays;
            _updateDbMode = content._updateDbMode;
            _historyValueMode = content._historyValueMode;
            _historyBufferCapacity = content._historyBufferCapacity;

            _webServerMode = content._webServerMode;
            _httpPort = content._httpPort;
            _httpBindingSettings = content._httpBindingSettings;
            _serveStaticWebfiles = content._serveStaticWebfiles;
            _customHttpRedirectUrl = content._customHttpRedirectUrl;
            _contentSecurityPolicyFrameAncestorSources = content._contentSecurityPolicyFrameAncestorSources;

            _sqlHostname = content._sqlHostname;
            _sqlPort = content._sqlPort;
            _sqlUseSsl = content._sqlUseSsl;
            _sqlDatabaseName = content._sqlDatabaseName;
            _sqlHistoryDatabaseName = content._sqlHistoryDatabaseName;
            _sqlUsername = content._sqlUsername;
            _sqlPassword = content._sqlPassword;

            _forceGarbageCollection = content._forceGarbageCollection;
        }
    }

    public override CodabixSettings Clone()
    {
        // Building through the constructor first reruns its platform defaults and the
        // associated-data check, and then every stored field is overwritten. The clone has no
        // project directory and stays writable even when this instance is the frozen singleton.
        var content = new CodabixProjectSettings(_passwordSecurity);

        content._projectName = _projectName;
        content._databaseMode = _databaseMode;
        content._accessSecurity = _accessSecurity;

        content._logLevel = _logLevel;
        content._logFileRetentionDays = _logFileRetentionDays;
        content._updateDbMode = _updateDbMode;
        content._historyValueMode = _historyValueMode;
        content._historyBufferCapacity = _historyBufferCapacity;

        content._webServerMode = _webServerMode;
        content._httpPort = _httpPort;
        content._httpBindingSettings = _httpBindingSettings;
        content._serveStaticWebfiles = _serveStaticWebfiles;
        content._customHttpRedirectUrl = _customHttpRedirectUrl;
        content._contentSecurityPolicyFrameAncestorSources = _contentSecurityPolicyFrameAncestorSources;

        content._sqlHostname = _sqlHostname;
        content._sqlPort = _sqlPort;
        content._sqlUseSsl = _sqlUseSsl;
        content._sqlDatabaseName = _sqlDatabaseName;
        content._sqlHistoryDatabaseName = _sqlHistoryDatabaseName;
        content._sqlUsername = _sqlUsername;
        content._sqlPassword = _sqlPassword;

        content._forceGarbageCollection = _forceGarbageCollection;

        return content;
    }

    // IO

    public void Load(string settingsPath)
    {
        // Parses the file into a CodabixSettingsJData and merges it into the current values
        // through Read, so keys missing from the file keep their present values.
        var settingsData = CodabixSettingsJData.Load(settingsPath);
        Read(settingsData);
    }

    public void Load(Stream stream)
    {
        var settingsData = CodabixSettingsJData.Load(stream);
        Read(settingsData);
    }

    // OVERRIDE

    public override void Read(CodabixSettingsData data)
    {
        Guard.DenyNull(data);

        // Only the JSON-backed data type is accepted, because several steps below inspect raw JSON
        // tokens through Raw. This type check runs before the read-only check, so wrong input
        // throws ArgumentException even on the singleton.
        if (data is not CodabixSettingsJData contentData)
            throw new ArgumentException();

        ThrowIfReadOnly();

        // Each value falls back to the current field, so Read layers the file over the constructor
        // defaults or over earlier reads. The project name keeps its directory-derived default
        // when the key is missing.
        _projectName = data.GetValue<string>("projectName", _projectName);
        // Enum keys accept either a name or a number. A JSON string is parsed case-insensitively
        // and ignored if unknown: "mssql" becomes MSSQL, while "foo" keeps the current mode. Any
        // other token is read as an integer and cast directly.
        if (contentData.Raw["databaseMode"]?.Type == Newtonsoft.Json.Linq.JTokenType.String)
        {
            if (Enum.TryParse(contentData.GetValue<string>("databaseMode", null), true, out CodabixDatabaseMode newDatabaseMode))
                _databaseMode = newDatabaseMode;
        }
        else
            _databaseMode = (CodabixDatabaseMode)data.GetValue<int>("databaseMode", (int)_databaseMode);

        if (contentData.Raw["logLevel"]?.Type == Newtonsoft.Json.Linq.JTokenType.String)
        {
            if (Enum.TryParse(contentData.GetValue<string>("logLevel", null), true, out CodabixLogLevel newLogLevel))
                _logLevel = newLogLevel;
        }
        else
            _logLevel = (CodabixLogLevel)data.GetValue<int>("logLevel", (int)_logLevel);

        _logFileRetentionDays = data.GetValue<int?>("logFileRetentionDays", _logFileRetentionDays);
        _historyBufferCapacity = data.GetValue<int>("historyBufferCapacity", _historyBufferCapacity);

        if (contentData.Raw["updateDbMode"]?.Type == Newtonsoft.Json.Linq.JTokenType.String)
        {
            if (Enum.TryParse(contentData.GetValue<string>("updateDbMode", null), true, out CodabixUpdateDbMode newUpdateDbMode))
                _updateDbMode = newUpdateDbMode;
        }
        else
            _updateDbMode = (CodabixUpdateDbMode)data.GetValue<int>("updateDbMode", (int)_updateDbMode);

        // Unlike the three enums above, historyValueMode is taken only from a string; a numeric
        // value leaves the current mode unchanged.
        if (contentData.Raw["historyValueMode"]?.Type == Newtonsoft.Json.Linq.JTokenType.String)
        {
            if (Enum.TryParse(contentData.GetValue<string>("historyValueMode", null), true, out CodabixHistoryValueMode newHistoryValueMode))
                _historyValueMode = newHistoryValueMode;
        }

        // SQL
        {
            // The nested 'sql' section, which Write produces, takes precedence. Only when it is
            // absent are the flat 'sql_' keys read from the top level, and that form has no SSL or
            // history-database entries.
            var sqlSection = data.GetSection("sql", CodabixSettingsSectionRetrievalOptions.Default);
            if (sqlSection != null)
            {
                // Null string values become empty, so the SQL string fields stay non-null after a
                // read.
                _sqlHostname = sqlSection.GetValue<string>("hostname", _sqlHostname) ?? string.Empty;
                _sqlPort = sqlSection.GetValue<int?>("port", _sqlPort);
                _sqlUseSsl = sqlSection.GetValue<bool>("useSsl", _sqlUseSsl);
                _sqlDatabaseName = sqlSection.GetValue<string>("databaseName", _sqlDatabaseName) ?? string.Empty;
                _sqlHistoryDatabaseName = sqlSection.GetValue<string>("historyDatabaseName", _sqlHistoryDatabaseName) ?? string.Empty;
                _sqlUsername = sqlSection.GetValue<string>("username", _sqlUsername) ?? string.Empty;

                // Password resolution works in this order. A plaintext 'password' wins. Otherwise
                // 'passwordE' is decrypted, giving an empty password if decryption fails. With
                // neither key, the current password is kept, or empty if there was none.
                var plainPassword = sqlSection.GetValue<string>("password", null);
                if (plainPassword == null)
                {
                    var encryptedPassword = sqlSection.GetValue<string>("passwordE", null);

                    if (encryptedPassword == null)
                        plainPassword = _sqlPassword ?? string.Empty;
                    else
                    {
                        if (!_passwordSecurity.TryDecryptPassword(encryptedPassword, out plainPassword!, doNotEncryptEmptyString: false))
                            plainPassword = string.Empty;
                    }
                }

                _sqlPassword = plainPassword;
            }
            else
            {
                _sqlHostname = data.GetValue<string>("sql_hostname", _sqlHostname) ?? string.Empty;
                _sqlPort = data.GetValue<int?>("sql_port", _sqlPort);
                _sqlDatabaseName = data.GetValue<string>("sql_database", _sqlDatabaseName) ?? string.Empty;
                _sqlUsername = data.GetValue<string>("sql_username", _sqlUsername) ?? string.Empty;

                // The flat layout follows the same plaintext-then-encrypted order, using the
                // 'sql_password' and 'sql_passwordE' keys.
                var plainPassword = data.GetValue<string>("sql_password", null);
                if (plainPassword == null)
                {
                    var encryptedPassword = data.GetValue<string>("sql_passwordE", null);

                    if (encryptedPassword == null)
                        plainPassword = _sqlPassword ?? string.Empty;
                    else
                    {
                        if (!_passwordSecurity.TryDecryptPassword(encryptedPassword, out plainPassword!, doNotEncryptEmptyString: false))
                            plainPassword = string.Empty;
                    }
                }

                _sqlPassword = plainPassword;
            }
        }

        // server settings

        var serverSettingsSection = (CodabixSettingsJData?)data.GetSection("serverSettings", CodabixSettingsSectionRetrievalOptions.Default);

        // Without a 'serverSettings' section the top-level object itself is used, and several keys
        // then carry a 'server_' prefix. For example, a top-level 'server_httpPort': 80 sets the
        // port to 80.
        var serverSettingsFromSystemSettingsSection = false;
        if (serverSettingsSection == null)
        {
            serverSettingsFromSystemSettingsSection = true;
            serverSettingsSection = contentData;
        }

        var s_prefix = serverSettingsFromSystemSettingsSection ? "server_" : string.Empty;

        // Follows the same string-or-number rule as the project-level enums.
        if (serverSettingsSection.Raw[s_prefix + "webServerMode"]?.Type == Newtonsoft.Json.Linq.JTokenType.String)
        {
            if (Enum.TryParse(serverSettingsSection.GetValue<string>(s_prefix + "webServerMode", null), true, out CodabixWebServerMode webServerMode))
                _webServerMode = webServerMode;
        }
        else
            _webServerMode = (CodabixWebServerMode)serverSettingsSection.GetValue<int>(s_prefix + "webServerMode", (int)_webServerMode);

        // A number that matches no defined mode falls back to Kestrel instead of keeping an
        // undefined value.
        if (!Enum.IsDefined(_webServerMode))
        {
            _webServerMode = CodabixWebServerMode.Kestrel;
        }

        _httpPort = serverSettingsSection.GetValue<int?>(serverSettingsFromSystemSettingsSection ? "server_httpPort" : "httpPort", _httpPort);

        _serveStaticWebfiles = serverSettingsSection.GetValue<bool>("serveStaticWebfiles", _serveStaticWebfiles);
        _customHttpRedirectUrl = serverSettingsSection.GetValue<string?>(serverSettingsFromSystemSettingsSection ? "server_CustomHttpRedirectUrl" : "customHttpRedirectUrl", _customHttpRedirectUrl);

        // Each entry loses its surrounding spaces and single or double quotes, so " 'self' "
        // becomes self. The resulting array replaces the previous list outright, and
        // ValidateForStartUp checks the characters later.
        var frameAncestorsSrcSettings = serverSettingsSection.GetArrayValue<string>("ContentSecurityPolicyFrameAncestorSources").Select(src => src.Trim(' ', '\'', '\"')).ToArray();
        _contentSecurityPolicyFrameAncestorSources = frameAncestorsSrcSettings;

        // The binding settings are rebuilt only when an HTTP settings object is present. Otherwise
        // the constructor's platform defaults, or earlier values, stay in place.
        if (serverSettingsSection.GetValue<Newtonsoft.Json.Linq.JObject>(serverSettingsFromSystemSettingsSection ? "server_wwwHttpSettings" : "httpSettings", null) is { } httpSettings)
        {
            List<CodabixHttpBinding> httpBindings = [];
            var jbindings = (Newtonsoft.Json.Linq.JArray?)httpSettings[serverSettingsFromSystemSettingsSection ? "server_bindings" : "bindings"];
            if (jbindings != null)
            {
                // Array items that are not JSON objects are skipped; each object becomes one
                // CodabixHttpBinding, in file order.
                foreach (var entry in jbindings.OfType<Newtonsoft.Json.Linq.JObject>())
                {
                    ReadOnlyMemory<byte>? kestrelCertificatePfxBlob = null;
                    string? kestrelCertificatePfxPassword = null;

                    bool httpsSysDisableHttp2 = false;
                    bool httpsSysDisableOcspStapling = false;
                    bool httpsSysDisableQuic = false;
                    bool httpsSysDisableTlsLegacy = false;
                    bool httpsSysDisableTls12 = false;
                    bool httpsSysDisableTls13 = false;

                    // The encrypted blob key is tried first, and the plain base64 PFX key is read
                    // only when the blob key is absent. A blob is base64-decoded and then
                    // decrypted, which reverses what Write does. Any catchable failure leaves the
                    // certificate unset instead of aborting the read.
                    if (entry.TryGetValue(serverSettingsFromSystemSettingsSection ? "server_kestrel_httpsCertificatePfxBlob" : "kestrelCertificatePfxBlob", out var jToken))
                    {
                        try
                        {
                            if ((string?)jToken is string base64EncodedPfxBlobEncrypted)
                            {
                                var encryptedBlob = Convert.FromBase64String(base64EncodedPfxBlobEncrypted);
                                kestrelCertificatePfxBlob = _passwordSecurity.DecryptPassword(encryptedBlob, doNotEncryptEmptyString: false);
                            }
                        }
                        catch (Exception ex) when (ex.CanCatch())
                        {
                        }
                    }
                    else if (entry.TryGetValue(serverSettingsFromSystemSettingsSection ? "server_kestrel_httpsCertificatePfx" : "kestrelCertificatePfx", out jToken))
                    {
                        try
                        {
                            if ((string?)jToken is string base64EncodedPfxFile)
                            {
                                // In the plain form the base64 text is the PFX file itself, stored
                                // without encryption.
                                kestrelCertificatePfxBlob = Convert.FromBase64String(base64EncodedPfxFile);
                            }
                        }
                        catch (Exception ex) when (ex.CanCatch())
                        {
                            /* ignore if certificates wasn't configured with a file */
                        }
                    }

                    if (entry.TryGetValue(serverSettingsFromSystemSettingsSection ? "kestrelHttpsCertificatePfxPassword" : "kestrelCertificatePfxPassword", out jToken))
                    {
                        _passwordSecurity.TryDecryptPassword((string)jToken!, out kestrelCertificatePfxPassword, doNotEncryptEmptyString: false);
                    }

                    // The HTTP.sys protocol flags start as false, and only keys that exist
                    // overwrite them. The QUIC, legacy TLS and TLS 1.2 flags use the same key name
                    // in both layouts.
                    if (entry.TryGetValue(serverSettingsFromSystemSettingsSection ? "server_https_http2Disabled" : "httpSysHttpsDisableHttp2", out jToken))
                    {
                        httpsSysDisableHttp2 = (bool)jToken!;
                    }

                    if (entry.TryGetValue(serverSettingsFromSystemSettingsSection ? "server_https_ocspStaplingDisabled" : "httpSysHttpsDisableOcspStapling", out jToken))
                    {
                        httpsSysDisableOcspStapling = (bool)jToken!;
                    }

                    if (entry.TryGetValue("httpSysHttpsDisableQuic", out jToken))
                    {
                        httpsSysDisableQuic = (bool)jToken!;
                    }

                    if (entry.TryGetValue("httpSysHttpsDisableTlsLegacy", out jToken))
                    {
                        httpsSysDisableTlsLegacy = (bool)jToken!;
                    }

                    if (entry.TryGetValue("httpSysHttpsDisableTls12", out jToken))
                    {
                        httpsSysDisableTls12 = (bool)jToken!;
                    }

                    if (entry.TryGetValue(serverSettingsFromSystemSettingsSection ? "server_https_tls13Disabled" : "httpSysHttpsDisableTls13", out jToken))
                    {
                        httpsSysDisableTls13 = (bool)jToken!;
                    }


                    // Hostname, port, https and the webhosting-store flag are read with direct
                    // casts, so each binding is expected to carry these keys. The binding type is
                    // always Normal when read from settings.
                    var httpBinding = new CodabixHttpBinding(
                    hostname: (string)entry[serverSettingsFromSystemSettingsSection ? "server_hostname" : "hostname"]!,
                    port: (int)entry[serverSettingsFromSystemSettingsSection ? "server_port" : "port"]!,
                    isHttps: (bool)entry[serverSettingsFromSystemSettingsSection ? "server_https" : "https"]!,
                    bindingType: CodabixHttpBindingType.Normal,
                    // kestrel
                    kestrelHttpsCertificatePfxBlob: kestrelCertificatePfxBlob,
                    kestrelHttpsCertificatePfxPassword: kestrelCertificatePfxPassword,
                    // windows http api
                    httpSysHttpsCertificateThumbprint: (string?)entry[serverSettingsFromSystemSettingsSection ? "server_https_certificateThumbprint" : "httpSysHttpsCertificateThumbprint"],
                    httpSysHttpsCertificateIsWebhostingStore: (bool)entry[serverSettingsFromSystemSettingsSection ? "server_https_certificateIsWebhostingStore" : "httpSysHttpsCertificateIsWebhostingStore"]!,
                    httpSysHttpsDisableHttp2: httpsSysDisableHttp2,
                    httpSysHttpsDisableOcspStapling: httpsSysDisableOcspStapling,
                    httpSysHttpsDisableQuic: httpsSysDisableQuic,
                    httpSysHttpsDisableTlsLegacy: httpsSysDisableTlsLegacy,
                    httpSysHttpsDisableTls12: httpsSysDisableTls12,
                    httpSysHttpsDisableTls13: httpsSysDisableTls13
                    );

                    httpBindings.Add(httpBinding);
                }
            }

            // The HSTS mode follows the string-or-number rule. An unknown name or a missing key
            // keeps the mode of the current binding settings.
            var stsSettingsKey = serverSettingsFromSystemSettingsSection ? "server_https_stsSetting" : "httpsStsSettingMode";
            CodabixHttpHstsSetting httpsStsSetting;

            if (httpSettings[stsSettingsKey]?.Type == Newtonsoft.Json.Linq.JTokenType.String)
            {
                if (Enum.TryParse(
                    (string?)httpSettings[stsSettingsKey],
                    ignoreCase: true,
                    out CodabixHttpHstsSetting newHttpsStsSetting)
                )
                {
                    httpsStsSetting = newHttpsStsSetting;
                }
                else
                    httpsStsSetting = _httpBindingSettings.HttpHstsSetting;
            }
            else
            {
                var intVal = ((int?)httpSettings[stsSettingsKey]);

                if (intVal != null)
                {
                    httpsStsSetting = (CodabixHttpHstsSetting)intVal.Value;
                }
                else
                    httpsStsSetting = _httpBindingSettings.HttpHstsSetting;
            }

            // useLocalPort and the two redirect values likewise fall back to the current binding
            // settings when their keys are absent.
            var localPortOnlyValue = (bool?)httpSettings["useLocalPort"];

            bool useLocalPort;

            if (localPortOnlyValue != null)
            {
                useLocalPort = localPortOnlyValue.Value;
            }
            else
                useLocalPort = _httpBindingSettings.UseLocalPort;

            string redirectHttpToHttpsHostname;
            if (httpSettings.TryGetValue("redirectHttpToHttpsHostname", out var jtoken))
                redirectHttpToHttpsHostname = (string)jtoken!;
            else
                redirectHttpToHttpsHostname = _httpBindingSettings.RedirectHttpToHttpsHostname;

            int redirectHttpToHttpsPort;
            if (httpSettings.TryGetValue("redirectHttpToHttpsPort", out jtoken))
                redirectHttpToHttpsPort = (int)jtoken!;
            else
                redirectHttpToHttpsPort = _httpBindingSettings.RedirectHttpToHttpsPort;

            // All the parts are combined into a new binding settings object, which replaces the
            // previous one.
            _httpBindingSettings = new(httpBindings, httpsStsSetting, useLocalPort, redirectHttpToHttpsHostname, redirectHttpToHttpsPort);
        }

        //

        if (data.GetValue<Newtonsoft.Json.Linq.JObject>("files", null) is { } fileAccessSettingsSec)
        {
            // When present, the file access settings rebuild AccessSecurity from scratch. Without
            // a 'files' object, the constructor's Normal-level access security, or earlier values,
            // remain.
            var fileAccessPermissions = new List<CodabixFileAccessPermission>();

            var fileAccessPermissionList = (Newtonsoft.Json.Linq.JArray?)fileAccessSettingsSec["permissions"];
            if (fileAccessPermissionList != null)
            {
                foreach (Newtonsoft.Json.Linq.JObject fileAccessPermission in fileAccessPermissionList.OfType<Newtonsoft.Json.Linq.JObject>())
                {
                    NetworkCredential? networkCredential = null;

                    // The presence of a 'FileCredential' key switches the whole entry to
                    // capitalised key names such as 'Path', 'Read' and 'PasswordE'. Otherwise
                    // lower-case names are used.
                    var isAlternativeFormat = fileAccessPermission.TryGetValue("FileCredential", out _);

                    if (fileAccessPermission[isAlternativeFormat ? "FileCredential" : "fileCredential"] is Newtonsoft.Json.Linq.JObject jNetworkCredential)
                    {
                        string? decryptedPassword;

                        // A plaintext password takes precedence. Otherwise the encrypted form is
                        // decrypted, and the password becomes empty if that fails.
                        if (jNetworkCredential.TryGetValue(isAlternativeFormat ? "Password" : "password", out var jPassword))
                        {
                            decryptedPassword = (string?)jPassword;
                        }
                        else
                        {
                            var encryptedPassword = (string)jNetworkCredential[isAlternativeFormat ? "PasswordE" : "passwordE"]!;
                            if (!_passwordSecurity.TryDecryptPassword(encryptedPassword, out decryptedPassword, doNotEncryptEmptyString: false))
                                decryptedPassword = string.Empty;
                        }

                        networkCredential = new NetworkCredential(
                            userName: (string)jNetworkCredential[isAlternativeFormat ? "UserName" : "username"]!,
                            password: decryptedPassword,
                            domain: (string)jNetworkCredential[isAlternativeFormat ? "Domain" : "domain"]!
                        );
                    }

                    var rdMember = fileAccessPermission[isAlternativeFormat ? "Read" : "read"];
                    var wrMember = fileAccessPermission[isAlternativeFormat ? "Write" : "write"];

                    CodabixFileAccess? readAccess;
                    CodabixFileAccess? writeAccess;

                    // Access values may be integers, which are cast directly, or case-insensitive
                    // names. Anything else, including a missing key or an unknown name, yields
                    // null.
                    if (rdMember?.Type == Newtonsoft.Json.Linq.JTokenType.Integer)
                        readAccess = (CodabixFileAccess)(int)rdMember;
                    else if (((string?)rdMember) is string readAccessStr && Enum.TryParse(readAccessStr, ignoreCase: true, out CodabixFileAccess rd))
                        readAccess = rd;
                    else
                        readAccess = null;

                    if (wrMember?.Type == Newtonsoft.Json.Linq.JTokenType.Integer)
                        writeAccess = (CodabixFileAccess)(int)wrMember;
                    else if (((string?)wrMember) is string writeAccessStr && Enum.TryParse(writeAccessStr, ignoreCase: true, out CodabixFileAccess wr))
                        writeAccess = wr;
                    else
                        writeAccess = null;

                    var fileAccess = new CodabixFileAccessPermission(
                        path: (string?)fileAccessPermission[isAlternativeFormat ? "Path" : "path"]!,
                        readAccess: readAccess,
                        writeAccess: writeAccess,
                        fileCredential: networkCredential,
                        networkConnectionDrive: (string?)fileAccessPermission[isAlternativeFormat ? "NetPath" : "netpath"]
                    );

                    fileAccessPermissions.Add(fileAccess);
                }
            }

            CodabixFileAccessLevel fileAccessLevel;

            // The level uses the same string-or-number rule and falls back to the level of the
            // current access security.
            if (fileAccessSettingsSec["level"]?.Type == Newtonsoft.Json.Linq.JTokenType.String)
            {
                if (Enum.TryParse((string?)fileAccessSettingsSec["level"], true, out CodabixFileAccessLevel newLevel))
                    fileAccessLevel = newLevel;
                else
                    fileAccessLevel = _accessSecurity.FileAccessLevel;
            }
            else
            {
                var intLevel = (int?)fileAccessSettingsSec["level"];

                if (intLevel != null)
                    fileAccessLevel = (CodabixFileAccessLevel)intLevel.Value;
                else
                    fileAccessLevel = _accessSecurity.FileAccessLevel;
            }

            // Outbound connections default to allowed when the key is missing, whereas
            // 'allowCSharp' counts only when it is explicitly true.
            _accessSecurity = new(
                fileAccessLevel,
                fileAccessPermissions,
                ((bool?)fileAccessSettingsSec["allowOutboundConnections"]) ?? true,
                ((bool?)fileAccessSettingsSec["allowCSharp"]) == true
                );
        }

        // Unlike the other values, a missing 'kernel' section or key sets this flag to false
        // instead of keeping the current value.
        var kernelSettingsObj = data.GetSection("kernel", CodabixSettingsSectionRetrievalOptions.Default);
        _forceGarbageCollection = kernelSettingsObj?.GetValue<bool>("forceGarbageCollection", false) == true;
    }

    public override void Write(CodabixSettingsData data)
    {
        Guard.DenyNull(data);

        // Write emits only the structured layout: enums as names, SQL values inside a 'sql'
        // section and server values inside 'serverSettings'. A saved file is therefore read back
        // through the section branches of Read.
        data.SetValue("projectName", _projectName);
        data.SetValue("databaseMode", _databaseMode.ToString());
        data.SetValue("logLevel", _logLevel.ToString());
        data.SetValue("logFileRetentionDays", _logFileRetentionDays);
        data.SetValue("updateDbMode", _updateDbMode.ToString());
        data.SetValue("historyValueMode", _historyValueMode.ToString());
        data.SetValue("historyBufferCapacity", _historyBufferCapacity);

        // SQL

        var sqlSection = data.GetSection("sql", CodabixSettingsSectionRetrievalOptions.CreateNew);
        sqlSection.SetValue("hostname", _sqlHostname);
        sqlSection.SetValue("port", _sqlPort);
        sqlSection.SetValue("useSsl", _sqlUseSsl);
        sqlSection.SetValue("databaseName", _sqlDatabaseName);
        sqlSection.SetValue("historyDatabaseName", _sqlHistoryDatabaseName);
        sqlSection.SetValue("username", _sqlUsername);
        // The SQL password is always stored encrypted under 'passwordE', never as a plaintext
        // 'password'.
        sqlSection.SetValue("passwordE", _passwordSecurity.EncryptPassword(_sqlPassword));

        // server settings

        var serverSettingsSection = data.GetSection("serverSettings", CodabixSettingsSectionRetrievalOptions.CreateNew);
        serverSettingsSection.SetValue("webServerMode", _webServerMode.ToString());
        serverSettingsSection.SetValue("httpPort", _httpPort);
        serverSettingsSection.SetValue("serveStaticWebfiles", _serveStaticWebfiles);
        serverSettingsSection.SetValue("customHttpRedirectUrl", _customHttpRedirectUrl);

        serverSettingsSection.SetValue("ContentSecurityPolicyFrameAncestorSources", _contentSecurityPolicyFrameAncestorSources);

        var jbindings = new Newtonsoft.Json.Linq.JArray();
        foreach (var binding in _httpBindingSettings.HttpBindings)
        {
            // Each binding is written in the unprefixed form that Read expects inside
            // 'serverSettings'. The PFX blob is encrypted and then base64-encoded, and a missing
            // blob is written as null.
            jbindings.Add(new Newtonsoft.Json.Linq.JObject()
            {
                ["https"] = binding.IsHttps,
                ["hostname"] = binding.Hostname,
                ["port"] = binding.Port,

                // kestrel
                ["kestrelCertificatePfxBlob"] = binding.KestrelHttpsCertificatePfxBlob == null ? null : Convert.ToBase64String(_passwordSecurity.EncryptPassword(binding.KestrelHttpsCertificatePfxBlob.Value.Span, doNotEncryptEmptyString: false)),
                ["kestrelCertificatePfxPassword"] = _passwordSecurity.EncryptPassword(binding.KestrelHttpsCertificatePfxPassword),

                // windows http api
                ["httpSysHttpsCertificateThumbprint"] = binding.HttpSysHttpsCertificateThumbprint,
                ["httpSysHttpsCertificateIsWebhostingStore"] = binding.HttpSysHttpsCertificateIsWebhostingStore,
                ["httpSysHttpsDisableHttp2"] = binding.HttpSysHttpsDisableHttp2,
                ["httpSysHttpsDisableOcspStapling"] = binding.HttpSysHttpsDisableOcspStapling,
                ["httpSysHttpsDisableQuic"] = binding.HttpSysHttpsDisableQuic,
                ["httpSysHttpsDisableTlsLegacy"] = binding.HttpSysHttpsDisableTlsLegacy,
                ["httpSysHttpsDisableTls12"] = binding.HttpSysHttpsDisableTls12,
                ["httpSysHttpsDisableTls13"] = binding.HttpSysHttpsDisableTls13,
            });
        }

        // Stored as the 'httpSettings' object, with the HSTS mode written as its name.
        serverSettingsSection.SetValue("httpSettings",
            new Newtonsoft.Json.Linq.JObject()
            {
                ["bindings"] = jbindings,
                ["httpsStsSettingMode"] = _httpBindingSettings.HttpHstsSetting.ToString(),
                ["useLocalPort"] = _httpBindingSettings.UseLocalPort,
                ["redirectHttpToHttpsHostname"] = _httpBindingSettings.RedirectHttpToHttpsHostname,
                ["redirectHttpToHttpsPort"] = _httpBindingSettings.RedirectHttpToHttpsPort,
            }
        );

        //

        var jpermissions = new Newtonsoft.Json.Linq.JArray();
        // Credential passwords are written encrypted under 'passwordE', and access values are
        // written as enum names, using the lower-case key form.
        foreach (var fa in _accessSecurity.FileAccessPermissions)
        {
            jpermissions.Add(new Newtonsoft.Json.Linq.JObject()
            {
                ["path"] = fa.Path,
                ["read"] = fa.ReadAccess?.ToString(),
                ["write"] = fa.WriteAccess?.ToString(),
                ["fileCredential"] = fa.FileCredential == null ? null : new Newtonsoft.Json.Linq.JObject()
                {
                    ["username"] = fa.FileCredential.UserName,
                    ["passwordE"] = _passwordSecurity.EncryptPassword(fa.FileCredential.Password),
                    ["domain"] = fa.FileCredential.Domain,
                },
                ["netpath"] = fa.NetworkConnectionDrive,
            });
        }

        // The 'allowCSharp' key carries AllowContextSensitiveResourceAccess. It is the same key
        // that Read passes to the access security constructor.
        data.SetValue("files", new Newtonsoft.Json.Linq.JObject()
        {
            ["level"] = _accessSecurity.FileAccessLevel.ToString(),
            ["allowOutboundConnections"] = _accessSecurity.AllowOutboundConnections,
            ["allowCSharp"] = _accessSecurity.AllowContextSensitiveResourceAccess,
            ["permissions"] = jpermissions,
        });

        // kernel

        var kernelSettingsObj = data.GetSection("kernel", CodabixSettingsSectionRetrievalOptions.CreateNew);
        kernelSettingsObj.SetValue("forceGarbageCollection", _forceGarbageCollection);
    }

    #region Validation

    /// <summary>
    /// Must be called before saving project settings.
    /// </summary>
    public void Validate()
    {
        // The MySQL and MSSQL modes need a non-blank host and database name, and other modes skip
        // this check. For example, MSSQL with the hostname "  " fails, because whitespace-only
        // counts as blank.
        if ((_databaseMode == CodabixDatabaseMode.MySQL || _databaseMode == CodabixDatabaseMode.MSSQL)
            && (
                string.IsNullOrWhiteSpace(_sqlHostname)
                || string.IsNullOrWhiteSpace(_sqlDatabaseName)
            )
        )
        {
            var databaseModeStr = (_databaseMode == CodabixDatabaseMode.MSSQL) ? "SQL" : "MySQL";
            throw new CodabixProjectSettingsValidationException(
                "The database mode is set to " + databaseModeStr + " but the SQL host or database name is empty.",
                databaseModeStr + " requires the server host and database name to be specified.");
        }

        // Save-time validation also runs every start-up check.
        ValidateForStartUp();
    }

    public void ValidateForStartUp()
    {
        // Rejects the HTTP.sys mode wherever CanUseWebServerModeHttpSys is false; Kestrel has no
        // platform condition here.
        if (_webServerMode == CodabixWebServerMode.WindowsHttpSys && CanUseWebServerModeHttpSys == false)
        {
            throw new CodabixProjectSettingsValidationException(
            $"The web server mode is configured to use {GetWebServerModeDispayName(CodabixWebServerMode.WindowsHttpSys)} as the HTTP server implementation, " +
            $"but it is not running on Windows or needed libraries are not available so this option can't be used. " +
            $"Please change the web server mode to {GetWebServerModeDispayName(CodabixWebServerMode.Kestrel)}.",
            "The configured web server mode is not available on this platform.");
        }

        // Comparisons with a null port are false, so a null port passes. Otherwise 0 or 65536
        // fails, while 1 and 65535 pass.
        if (_httpPort <= 0 || _httpPort > IPEndPoint.MaxPort)
            throw new InvalidOperationException($"The configured HTTP port '{_httpPort}' is out of range.");

        // Null entries are skipped. Every other entry may contain only ASCII letters, digits and
        // the listed punctuation, so a space or a quote, as in "'self'", throws.
        foreach (var entry in _contentSecurityPolicyFrameAncestorSources)
        {
            if (entry == null)
                continue;

            foreach (var ch in entry)
            {
                if (!(ch is (>= 'A' and <= 'Z') or (>= 'a' and <= 'z') or (>= '0' and <= '9') || ch is '+' or '-' or '.' or ':' or '/' or '*' or '%' or '@' or '!' or '$' or '&' or '='))
                    throw new InvalidOperationException($"Character '{ch}' is not allowed in ContentSecurityPolicyFrameAncestorSources entry '{entry}'.");
            }
        }
    }

    #endregion

    private void ThrowIfReadOnly()
    {
        if (s_instanceInitialized)
        {
            throw new InvalidOperationException("The project settings cannot be modified because the singleton instance has already been initialized.");
        }
    }

    // STATIC

    public static void InitializeSingletonProjectSettings(string projectDirectory)
    {
        // Rejects a null or empty directory before anything is loaded.
        DenyIfProjectDirectoryNotDefined(projectDirectory);

        var projectSettings = LoadFromDirectory(projectDirectory);

        // The instance is frozen before it is published. Its directory is assigned to the field
        // and its access security is adjusted through the AccessSecurity object, so neither goes
        // through the setters, which would now throw.
        projectSettings.s_instanceInitialized = true;
        projectSettings._projectDirectory = projectDirectory;
        projectSettings.AccessSecurity.ApplyDirectoryNeedAccess(projectDirectory);

        // Published last. A second call replaces the singleton with a newly loaded instance, and
        // the earlier instance stays frozen.
        s_instance = projectSettings;
    }

    /// <summary>
    /// Returns the last component of the path, such as Plant1 for a directory path ending in
    /// Plant1. It returns null for null input, or when DirectoryInfo throws a catchable exception
    /// for the path.
    /// </summary>
    public static string? GetDefaultProjectName(string? projectDirectory)
    {
        if (projectDirectory == null)
            return null;

        try
        {
            var projectName = new DirectoryInfo(projectDirectory).Name;
            return projectName;
        }
        catch (Exception ex) when (ex.CanCatch())
        {
            return null;
        }
    }

    public static string GetProjectSettingsFilePath(string directory) => Path.Combine(directory, ProjectSettingsFileName);

    public static CodabixProjectSettings LoadFromDirectory(string projectDirectory)
    {
        DenyIfProjectDirectoryNotDefined(projectDirectory);

        try
        {
            CodabixPasswordSecurity passwordSecurity;

            try
            {
                // A missing key file is not an error: a fresh password security without associated
                // data is created, and SaveToDirectory persists it later. Other load failures
                // reach the outer catch.
                passwordSecurity = CodabixPasswordSecurity.LoadFromDirectory(projectDirectory);
            }
            catch (FileNotFoundException)
            {
                passwordSecurity = new(keySupportsAssociatedData: false);
            }

            // The folder name becomes the project name unless the settings file supplies
            // 'projectName'.
            var projectSettings = new CodabixProjectSettings(passwordSecurity)
            {
                _projectName = GetDefaultProjectName(projectDirectory)!,
            };

            projectSettings.Load(GetProjectSettingsFilePath(projectDirectory));
            return projectSettings;
        }
        catch (Exception ex) when (ex.CanCatch())
        {
            // Any catchable failure, including the constructor's associated-data check, is
            // rethrown as InvalidOperationException with the original as its inner exception.
            throw new InvalidOperationException("Error loading the Codabix project settings.", ex);
        }
    }

    public static void SaveToDirectory(string projectDirectory, CodabixProjectSettings projectSettings)
    {
        DenyIfProjectDirectoryNotDefined(projectDirectory);

        // A fresh data object is written, so keys that Write does not produce are not carried over
        // from an existing file.
        var contentData = new CodabixSettingsJData();
        projectSettings.Write(contentData);
        contentData.Save(GetProjectSettingsFilePath(projectDirectory!));
        // The password security is saved after the settings file whose encrypted values depend on
        // it. Both must stay together for a later LoadFromDirectory to decrypt them.
        projectSettings.PasswordSecurity.SaveToDirectory(projectDirectory);
    }

    /// <summary>
    /// Null and empty count as undefined, while a whitespace-only path counts as defined.
    /// </summary>
    public static bool IsProjectDirectoryDefined(string? projectDirectory)
        => !string.IsNullOrEmpty(projectDirectory);

    public static void DenyIfProjectDirectoryNotDefined(string? projectDirectory)
    {
        if (IsProjectDirectoryDefined(projectDirectory) == false)
            throw new InvalidOperationException("The current project settings do not have a valid project directory.");
    }

    /// <summary>
    /// Only Kestrel and HTTP.sys have display names; any other value throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public static string GetWebServerModeDispayName(CodabixWebServerMode mode) => mode switch
    {
        CodabixWebServerMode.Kestrel => WebServerModeKestrelDisplayName,
        CodabixWebServerMode.WindowsHttpSys => WebServerModeHttpSysDisplayName,
        _ => throw new ArgumentOutOfRangeException(nameof(mode)),
    };
}
