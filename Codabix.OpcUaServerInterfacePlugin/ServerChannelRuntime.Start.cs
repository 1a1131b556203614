using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Security.Cryptography.X509Certificates;
using Codabix;
using Codabix.Logging;
using Codabix.OpcUa.ServerInterfacePlugin;
using Opc.UaFx.Server;

// Starts and stops the OPC UA server of a channel on the channel's settings.
sealed partial class ServerChannelRuntime
{
    private const string NamespaceUri = "http://codabix.com/UA/Nodes/";

    public ICodabixNodeService GetNodeService() => this.nodeService;

    public ICodabixUserService GetUserService() => this.userService;

    public DiagnosticsSettings.DiagnosticsFlags Diagnostics => this.diag;

    public void Start()
    {
        var application = this.settings.Application;
        var security = this.settings.Security;
        var transport = this.settings.Transport;

        this.diag = new DiagnosticsSettings.DiagnosticsFlags(this.settings.Diagnostics);
        this.cultureName = CultureInfo.CurrentCulture.Name;

        string hostName = application.HostnameMode == HostnameMode.Custom && !string.IsNullOrWhiteSpace(application.CustomHostName)
            ? application.CustomHostName!
            : Environment.MachineName;
        string scheme = application.TransportProtocol == TransportProtocol.Https ? "https" : "opc.tcp";
        string separator = string.IsNullOrEmpty(application.NodeIdSeparator) ? "/" : application.NodeIdSeparator!;

        this.bridgeManager = new NodeBridgeManager(this, this.rootNode, this.addUserGroupFolder, NamespaceUri, separator[0]);

        var server = new OpcServer($"{scheme}://{hostName}:{application.Port}/", this.bridgeManager);
        server.ApplicationName = application.ApplicationName ?? "Codabix";

        server.Security.AutoAcceptUntrustedCertificates = security.AutoAcceptUntrustedCertificates;
        if (security.NonePolicy.IsActive)
            server.Security.EndpointPolicies.Add(new OpcSecurityPolicy("None", security.NonePolicy.PolicyLevel));
        foreach (var (name, policy) in new (string, EndpointPolicy)[] { ("Basic128Rsa15", security.Basic128Rsa15Policy), ("Basic256", security.Basic256Policy), ("Basic256Sha256", security.Basic256Sha256Policy) })
        {
            if (policy.IsActive)
                server.Security.EndpointPolicies.Add(new OpcSecurityPolicy(name, policy.PolicyLevel));
        }

        server.Security.UserNameValidation = this.FindIdentity;

        server.Quotas.ChannelLifetime = transport.ChannelLifetime;
        server.Quotas.MaxArrayLength = transport.MaxArrayLength;
        server.Quotas.MaxBufferSize = transport.MaxBufferSize;
        server.Quotas.MaxByteStringLength = transport.MaxByteStringLength;
        server.Quotas.MaxMessageSize = transport.MaxMessageSize;
        server.Quotas.MaxMessageQueueSize = transport.MaxMessageQueueSize;
        server.Quotas.MaxNotificationsPerPublish = transport.MaxNotificationsPerPublish;
        server.Quotas.MaxStringLength = transport.MaxStringLength;
        server.Quotas.OperationTimeout = transport.OperationTimeout;
        server.Quotas.SecurityTokenLifetime = transport.SecurityTokenLifetime;
        server.MinSessionTimeout = this.settings.MinSessionTimeout;
        server.MaxSessionTimeout = this.settings.MaxSessionTimeout;

        try
        {
            // a certificate that is no PKCS#12 is a start error of the channel, not of the program
            var certificate = application.ApplicationCertificate;
            if (certificate != null && certificate.Count > 0)
                server.Certificate = X509CertificateLoader.LoadPkcs12(certificate.ToArray(), null, X509KeyStorageFlags.Exportable);

            server.Start();
            this.bridgeManager.Start();
        }
        catch (Exception ex)
        {
            this.Log(CodabixRuntimeLogCategory.Error, $"The server could not be started at {server.Address}: {ex.Message}");
            this.bridgeManager.Stop();
            server.Dispose();
            this.channel.Status.Update(-1, ex.Message);
            return;
        }

        this.server = server;
        lock (Plugin.CurrentPlugin.Runtimes)
            Plugin.CurrentPlugin.Runtimes.Add(this);
        this.channel.Status.Update(100, $"Running at {server.Address}");
        this.Log(CodabixRuntimeLogCategory.Info, $"The server was started at {server.Address}.");
    }

    public void Stop()
    {
        var server = Interlocked.Exchange(ref this.server, null);

        if (server == null)
            return;

        lock (Plugin.CurrentPlugin.Runtimes)
            Plugin.CurrentPlugin.Runtimes.Remove(this);

        this.bridgeManager.Stop();
        server.Dispose();
        this.Log(CodabixRuntimeLogCategory.Info, $"The server at {server.Address} was stopped.");
    }

    public void Log(CodabixRuntimeLogCategory category, string message)
    {
        if (this.diag.LoggingEnabled || category == CodabixRuntimeLogCategory.Error)
            this.serverInterface.DiagnosticsLogger?.Log(category, $"[{this.channel.Label}] {message}");
    }

    // The identity a Codabix user logs in with (null: no such user).
    private OpcServerIdentity? FindIdentity(string userName)
    {
        var user = this.userService.GetUsers(queryUsername: userName).Users.FirstOrDefault(u => !u.IsAnonymousUser && u.VerifyLoginName(userName));
        return user == null ? null : new UserPasswordIdentity(user);
    }
}

sealed partial class UserPasswordIdentity
{
    public UserPasswordIdentity(ICodabixUser user)
        : base(user.LoginName, user.LoginPassword)
    {
        this.user = user;
    }
}

sealed partial class DiagnosticsSettings
{
    public partial struct DiagnosticsFlags
    {
        public DiagnosticsFlags(DiagnosticsSettings settings)
        {
            this.loggingEnabled = settings.LoggingEnabled;
            this.logSessionEvents = settings.LogSessionEvents;
            this.logSubscriptionEvents = settings.LogSubscriptionEvents;
            this.logMonitoredItemEvents = settings.LogMonitoredItemEvents;
            this.logReadWriteEvents = settings.LogReadWriteEvents;
            this.logNodeManagerTrace = settings.LogNodeManagerTrace;
            this.logAddressSpaceChanges = settings.LogAddressSpaceChanges;
        }

        public bool LoggingEnabled => this.loggingEnabled;
        public bool LogMonitoredItemEvents => this.loggingEnabled && this.logMonitoredItemEvents;
        public bool LogReadWriteEvents => this.loggingEnabled && this.logReadWriteEvents;
        public bool LogNodeManagerTrace => this.loggingEnabled && this.logNodeManagerTrace;
        public bool LogAddressSpaceChanges => this.loggingEnabled && this.logAddressSpaceChanges;
    }
}

sealed partial class OpcUaServerChannel
{
    private ChannelLabel? label;

    public string Label => this.label?.label ?? this.Name;

    // Takes the channel's name for the lines the runtime logs.
    private void CaptureLabel()
    {
        this.label = new ChannelLabel { label = this.Name };
    }
}
