namespace Codabix.Configuration;

/// <summary>
/// Represents the settings for HTTP bindings.
/// </summary>
public class CodabixHttpBindingSettings
{
    private readonly bool useLocalPort;
    private readonly IReadOnlyList<CodabixHttpBinding> httpBindings;
    private readonly CodabixHttpHstsSetting httpHstsSetting;
    private readonly string? redirectHttpToHttpsHostname;
    private readonly int redirectHttpToHttpsPort;

    /// <summary>
    /// Initializes a new instance of the <see cref="CodabixHttpBindingSettings"/> class.
    /// </summary>
    /// <param name="httpBindings">The list of HTTP bindings.</param>
    /// <param name="httpHstsSetting">The HTTP strict transport security setting.</param>
    /// <param name="useLocalPort">Indicates whether to use the local port.</param>
    /// <param name="redirectHttpToHttpsHostname">The hostname to redirect HTTP to HTTPS. Default null specifies no redirection.</param>
    /// <param name="redirectHttpToHttpsPort">The port to redirect HTTP to HTTPS. Default 443.</param>
    /// <exception cref="ArgumentException">The specified hostname of <paramref name="redirectHttpToHttpsHostname"/> is invalid.</exception>
    public CodabixHttpBindingSettings(IReadOnlyList<CodabixHttpBinding> httpBindings, CodabixHttpHstsSetting httpHstsSetting, bool useLocalPort, string? redirectHttpToHttpsHostname = null, int redirectHttpToHttpsPort = 443)
    {
        if (redirectHttpToHttpsHostname is not null)
        {
            CodabixHttpBinding.EnsureHost(redirectHttpToHttpsHostname);
        }
        this.httpBindings = httpBindings;
        this.httpHstsSetting = httpHstsSetting;
        this.useLocalPort = useLocalPort;
        this.redirectHttpToHttpsHostname = redirectHttpToHttpsHostname;
        this.redirectHttpToHttpsPort = redirectHttpToHttpsPort;
    }

    /// <summary>
    /// Initializes the default settings: no explicit bindings and no HSTS.
    /// </summary>
    /// <param name="useLocalPort">Indicates whether to use the local port.</param>
    public CodabixHttpBindingSettings(bool useLocalPort)
        : this(Array.Empty<CodabixHttpBinding>(), CodabixHttpHstsSetting.No, useLocalPort)
    {
    }

    /// <summary>
    /// Determines whether to use the local port.
    /// </summary>
    public bool UseLocalPort
        => useLocalPort;

    /// <summary>
    /// Gets the list of HTTP bindings.
    /// </summary>
    public IReadOnlyList<CodabixHttpBinding> HttpBindings
        => httpBindings;

    /// <summary>
    /// Gets the HTTP strict transport security setting.
    /// </summary>
    public CodabixHttpHstsSetting HttpHstsSetting
        => httpHstsSetting;

    /// <summary>
    /// Gets the hostname to redirect HTTP to HTTPS.
    /// </summary>
    public string? RedirectHttpToHttpsHostname
        => redirectHttpToHttpsHostname;

    /// <summary>
    /// Gets the port to redirect HTTP to HTTPS.
    /// </summary>
    public int RedirectHttpToHttpsPort
        => redirectHttpToHttpsPort;
}
