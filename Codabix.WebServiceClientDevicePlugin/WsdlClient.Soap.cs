using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;

static partial class WsdlClient {

  /// <summary>
  /// The body of a SOAP request: the method's element (in the namespace <paramref name="ns"/>) with one element per argument.
  /// </summary>
  public static IEnumerable<XElement> EncodeSoap(string method, string? ns, IEnumerable<(string Name, object? value)> arguments, bool defineElementsInEmptyNamespace) {
    XNamespace methodNamespace = ns ?? string.Empty;
    var source = new NodeSource { ElementNamespace = defineElementsInEmptyNamespace ? XNamespace.None : methodNamespace };
    yield return new XElement(methodNamespace + method, source.EnumerateNodes(new NameValueBuffer(arguments)));
  }

  public static ValueTask<IEnumerable<XElement>> PostSoapAsync(this HttpClient httpClient, string endpointUrl, bool useVersion2, string? soapAction, IEnumerable<XElement> bodyElements, IEnumerable<XElement>? headerElements, string? authorization, CancellationToken cancellationToken) =>
    PostAsync(httpClient, endpointUrl, authorization, headerElements, bodyElements, useVersion2, soapAction, cancellationToken);

  /// <summary>
  /// The values of a SOAP answer: each child of the response element by its name (its text, or the texts of its children for an array).
  /// </summary>
  public static IEnumerable<(string, object?)> DecodeSoap(IEnumerable<XElement> bodyElements) {
    foreach (var response in bodyElements) {
      foreach (var element in response.Elements()) {
        yield return element.HasElements
          ? (element.Name.LocalName, element.Elements().Select(item => item.Value).ToList())
          : (element.Name.LocalName, element.Value);
      }
    }
  }

  /// <summary>
  /// The XML content of an argument value: XML schema text, an array as one element per item.
  /// </summary>
  private static object? ToXmlContent(object? value) => value switch {
    null => null,
    string text => text,
    bool flag => XmlConvert.ToString(flag),
    DateTime time => XmlConvert.ToString(time, XmlDateTimeSerializationMode.RoundtripKind),
    TimeSpan span => XmlConvert.ToString(span),
    byte[] bytes => Convert.ToBase64String(bytes),
    IEnumerable items => items.Cast<object?>().Select(item => new XElement("item", ToXmlContent(item))).ToList(),
    _ => Convert.ToString(value, CultureInfo.InvariantCulture),
  };

  private sealed class NameValueBuffer {
    public readonly IEnumerable<(string, object?)> Values;

    public NameValueBuffer(IEnumerable<(string, object?)> values) => Values = values;
  }

}

/// <summary>
/// A SOAP fault answered by the web service.
/// </summary>
internal sealed class SoapFaultException : Exception {
  public SoapFaultException(string faultCode, string? subcode, string? detail)
    : base("SOAP fault " + faultCode + (subcode is null ? "" : " (" + subcode + ")") + (detail is null ? "" : ": " + detail)) {
    FaultCode = faultCode;
    Subcode = subcode;
    Detail = detail;
  }

  public string FaultCode { get; }

  public string? Subcode { get; }

  public string? Detail { get; }
}
