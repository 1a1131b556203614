/*
 * Sends HTTP requests for a web-service client: it fetches a WSDL document, pings an endpoint with
 * HEAD, and posts SOAP-style envelopes whose result child elements it returns. PostAsync picks one
 * of two namespaces and content types from useVersion2 and uses the chosen namespace both to build
 * the request envelope and to read the response. A fault element in the response becomes a
 * SoapFaultException, parsed differently per version. NodeSource turns a tag value into XML nodes
 * for use as message content.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

using Lorvirix.Web;

static partial class WsdlClient {

  public static readonly XNamespace DefaultNamespace = StringTable.kd(1529662059);
  public static readonly XNamespace AlternateNamespace = StringTable.kd(1529662875);

  private sealed partial class NodeSource {

    public XNamespace ElementNamespace;

    /// <summary>
    /// A NameValueBuffer yields one element per pair, each named in ElementNamespace. Any other
    /// value becomes a single text node.
    /// </summary>
    internal IEnumerable<XNode> EnumerateNodes(object tag) {
      if (tag is NameValueBuffer buffer) {
        foreach ((string name, object value) in buffer.Values) {
          yield return new XElement(ElementNamespace + name, ToXmlContent(value));
        }
      } else {
        // Invariant culture keeps numbers culture-neutral; for example, 1.5 becomes "1.5" even
        // where the decimal separator is a comma.
        yield return new XText(Convert.ToString(tag, CultureInfo.InvariantCulture));
      }
    }

  }

  public static async ValueTask<WsdlDocument> GetWsdlAsync(this HttpClient httpClient, string url, string? authorization, CancellationToken cancellationToken) {
    using var request = new HttpRequestMessage(HttpMethod.Get, url);
    request.Version = httpClient.DefaultRequestVersion;
    if (!string.IsNullOrWhiteSpace(authorization)) {
      // AuthenticationHeaderValue.Parse throws FormatException on a malformed value, before any
      // request is sent.
      request.Headers.Authorization = AuthenticationHeaderValue.Parse(authorization);
    }
    using var response = await httpClient.SendAsync(request, cancellationToken);
    response.EnsureSuccessStatusCode();
    MediaTypeHeaderValue? type = response.Content.Headers.ContentType;
    string? media_type = type?.MediaType;
    // Any other media type, including a missing Content-Type, throws, and the message names the
    // type received.
    if (media_type != StringTable.kd(1529662422) && media_type != StringTable.kd(1529662441)) {
      throw new InvalidOperationException(StringTable.kd(1529662220) + (type?.MediaType ?? StringTable.kd(1529662252)));
    }
    // With a declared charset, the body is decoded as a string using that charset. Without one,
    // the raw bytes go to XDocument.Load, which detects the encoding from a byte-order mark or the
    // XML declaration.
    if (type!.CharSet is not null) {
      return WsdlDocument.Parse(await response.Content.ReadAsStringAsync(cancellationToken));
    }
    using var stream = new MemoryStream(await response.Content.ReadAsByteArrayAsync(cancellationToken));
    return new WsdlDocument(XDocument.Load(stream));
  }

  /// <summary>
  /// The response status is not checked, so only transport errors or cancellation from SendAsync
  /// make this call fail.
  /// </summary>
  public static async ValueTask PingAsync(this HttpClient httpClient, string url, string? credentials, CancellationToken cancellationToken) {
    using var request = new HttpRequestMessage(HttpMethod.Head, url);
    request.Version = httpClient.DefaultRequestVersion;
    using var response = await httpClient.SendAsync(request, cancellationToken);
  }

  public static async ValueTask<IEnumerable<XElement>> PostAsync(this HttpClient httpClient, string endpointUrl, string? authorization, IEnumerable<XElement>? headerElements, IEnumerable<XElement>? bodyElements, bool useVersion2, string? soapAction, CancellationToken cancellationToken) {
    Encoding content_encoding = Encoding.UTF8;
    // The same xns is used later to locate the response elements, so a reply in the other
    // namespace is treated as missing its body.
    var xns = useVersion2 ? WsdlClient.AlternateNamespace : WsdlClient.DefaultNamespace;
    string content_type = useVersion2 ? StringTable.kd(1529662268) : StringTable.kd(1529662422);
    HttpContent? content = null;
    if (bodyElements is not null) {
      XElement body = new XElement(xns + StringTable.kd(1529662275));
      if (headerElements is not null) {
        var soaphead = new XElement(xns + StringTable.kd(1529662290));
        body.Add(soaphead);
        foreach (XElement element in headerElements) {
          soaphead.Add(element);
        }
      }
      XElement container = new XElement(xns + StringTable.kd(1529662311));
      body.Add(container);
      foreach (XElement element in bodyElements) {
        container.Add(element);
      }
      // The declaration takes its encoding from content_encoding.WebName, so it matches the UTF-8
      // bytes that StringContent sends.
      var envelope = new XDocument(new XDeclaration(StringTable.kd(1529662330), content_encoding.WebName, StringTable.kd(1529662320)), body);
      content = new StringContent(envelope.ToString(SaveOptions.DisableFormatting), content_encoding);
      content.Headers.ContentType = new MediaTypeHeaderValue(content_type);
      if (useVersion2 && soapAction is not null) {
        // In version 2 the action travels as a Content-Type parameter, so it is only sent when
        // there is a body. Version 1 sends it as a separate request header instead (see below).
        content.Headers.ContentType.Parameters.Add(new NameValueHeaderValue(StringTable.kd(1529662089), soapAction));
      }
    }
    using var request = new HttpRequestMessage(/* Send as POST with a body or as GET without one */ content is not null ? HttpMethod.Post : HttpMethod.Get, endpointUrl);
    request.Version = httpClient.DefaultRequestVersion;
    request.Content = content;
    request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(content_type));
    if (!string.IsNullOrWhiteSpace(authorization))
      request.Headers.Authorization = AuthenticationHeaderValue.Parse(authorization);
    if (!useVersion2 && soapAction is not null) {
      request.Headers.Add(StringTable.kd(1529662106), soapAction);
    }
    using var response = await httpClient.SendAsync(request, cancellationToken);
    // A 500 status is let through so that a fault carried in its body can be parsed. Each later
    // error path first calls EnsureSuccessStatusCode, so a 500 without a readable fault surfaces
    // as HttpRequestException.
    if (response.StatusCode != HttpStatusCode.InternalServerError)
      response.EnsureSuccessStatusCode();
    if (response.Content is null) {
      response.EnsureSuccessStatusCode();
      throw new InvalidOperationException(StringTable.kd(1529662123));
    }
    MediaTypeHeaderValue? type = response.Content.Headers.ContentType;
    string? media_type = type?.MediaType;
    if (media_type != StringTable.kd(1529662422) && media_type != StringTable.kd(1529662268)) {
      response.EnsureSuccessStatusCode();
      throw new InvalidOperationException(StringTable.kd(1529662220) + (type?.MediaType ?? StringTable.kd(1529662252)));
    }
    XDocument response_xml;
    if (type!.CharSet is not null) {
      response_xml = XDocument.Parse(await response.Content.ReadAsStringAsync(cancellationToken));
    } else {
      using var stream = new MemoryStream(await response.Content.ReadAsByteArrayAsync(cancellationToken));
      response_xml = XDocument.Load(stream);
    }
    // A missing root or container element yields null here instead of throwing.
    var item = response_xml.Element(xns + StringTable.kd(1529662275))?.Element(xns + StringTable.kd(1529662311));
    if (item is null) {
      response.EnsureSuccessStatusCode();
      throw new InvalidDataException(StringTable.kd(1529662148));
    }
    if (item.Element(xns + StringTable.kd(1529662196)) is XElement fault) {
      if (useVersion2) {
        XElement? code_element = fault.Element(xns + StringTable.kd(1529661960));
        // Only the fault code is required. A missing or non-text code throws InvalidDataException,
        // while subcode and detail stay null when absent.
        string faultcode = (code_element?.Element(xns + StringTable.kd(1529661983))?.FirstNode as XText)?.Value ?? throw new InvalidDataException();
        string? subcode = (code_element?.Element(xns + StringTable.kd(1529661971))?.Element(xns + StringTable.kd(1529661983))?.FirstNode as XText)?.Value;
        string? detail = null;
        XElement? detailelement = fault.Element(xns + StringTable.kd(1529661989));
        if (detailelement is not null) {
          detail = detailelement.Element(xns + StringTable.kd(1529662006))?.Nodes().OfType<XText>().FirstOrDefault()?.Value;
        }
        throw new SoapFaultException(faultcode, subcode, detail);
      } else {
        // The version 1 fault children are looked up without a namespace, unlike every other
        // lookup in this method.
        string faultcode = (fault.Element(StringTable.kd(1529662029))?.FirstNode as XText)?.Value ?? throw new InvalidDataException();
        string faultstring = (fault.Element(StringTable.kd(1529662045))?.FirstNode as XText)?.Value ?? throw new InvalidDataException();
        throw new SoapFaultException(faultcode, null, faultstring);
      }
    }
    // This is reached only without a fault element, so a 500 reply carrying ordinary content still
    // throws here.
    response.EnsureSuccessStatusCode();
    return item.Elements();
  }

}
