using Codabix;
using Codabix.EntityModel;
using Codabix.WebServiceClientDevicePlugin;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;

internal sealed partial class WebServiceChannelWorker
{
    private readonly List<ICodabixNode> _commandNodes = new List<ICodabixNode>();
    private ICodabixNode? _methodsNode;
    private Stopwatch? _runTime;

    /// <summary>
    /// Starts the status check and binds the command to the channel's method nodes (those created later too).
    /// </summary>
    public void Start()
    {
        _runTime = Stopwatch.StartNew();
        _maintenanceCancel = new CancellationTokenSource();

        using (_entityService.LockRead())
        {
            _methodsNode = _channel.Methods.Binding.Node;
            _methodsNode.ChildrenChanged += OnMethodsChanged;
            foreach (var methodNode in _methodsNode.Children)
                RegisterCommand(methodNode);
        }

        _maintenanceTask = ConnectAsync(_maintenanceCancel.Token);
    }

    public void Stop()
    {
        using (_entityService.LockRead())
        {
            if (_methodsNode != null)
                _methodsNode.ChildrenChanged -= OnMethodsChanged;

            lock (_commandNodes)
            {
                foreach (var node in _commandNodes)
                    node.UnregisterCommand(_command);
                _commandNodes.Clear();
            }
        }

        _maintenanceCancel?.Cancel();
        try
        {
            _maintenanceTask?.GetAwaiter().GetResult();
        }
        finally
        {
            _maintenanceCancel?.Dispose();
            _maintenanceCancel = null;
        }
    }

    private void OnMethodsChanged(ICodabixNode sender, CodabixNodeChildrenChangedEventArgs e)
    {
        foreach (var methodNode in e.Added)
            RegisterCommand(methodNode);
    }

    private void RegisterCommand(ICodabixNode methodNode)
    {
        lock (_commandNodes)
        {
            methodNode.RegisterCommand(_command);
            _commandNodes.Add(methodNode);
        }
    }

    /// <summary>
    /// Throws when the channel is not running, or when it runs without a licence volume and its run limit (seconds) has passed.
    /// </summary>
    public void VerifyEnabled()
    {
        if (_maintenanceCancel is not { IsCancellationRequested: false })
            throw new InvalidOperationException(Constants.HI3);

        if (_hostVersion is long limit && _runTime!.Elapsed.TotalSeconds > limit)
            throw new InvalidOperationException("The channel ran its " + limit.ToString(CultureInfo.InvariantCulture) + " seconds without a licence volume.");
    }

    public ICodabixEntityService GetEntityService() => _entityService;

    private static HttpClient MakeClient(bool ignoreSslErrors)
    {
        var handler = new HttpClientHandler();
        if (ignoreSslErrors)
            handler.ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator;

        return new HttpClient(handler);
    }

    /// <summary>
    /// Converts a value of a SOAP answer (the text of an element, or a list of them) to the type of an output argument.
    /// </summary>
    public static object? ConvertTo(object? value, CodabixTypeCode typeCode, bool isArray)
    {
        if (value is null)
            return null;

        if (isArray)
        {
            var items = value is IEnumerable list and not string ? list.Cast<object?>() : new[] { value };
            var elementType = CodabixType.GetUnderlyingType(typeCode, false);
            var result = Array.CreateInstance(elementType, items.Count());
            var i = 0;
            foreach (var item in items)
                result.SetValue(ConvertTo(item, typeCode, false), i++);
            return result;
        }

        var text = Convert.ToString(value, CultureInfo.InvariantCulture)!;
        return typeCode switch
        {
            CodabixTypeCode.String => text,
            CodabixTypeCode.Boolean => XmlConvert.ToBoolean(text),
            CodabixTypeCode.DateTime => XmlConvert.ToDateTime(text, XmlDateTimeSerializationMode.RoundtripKind),
            CodabixTypeCode.TimeSpan => XmlConvert.ToTimeSpan(text),
            CodabixTypeCode.Blob => Convert.FromBase64String(text),
            _ => Convert.ChangeType(text, CodabixType.GetUnderlyingType(typeCode, false), CultureInfo.InvariantCulture),
        };
    }
}
