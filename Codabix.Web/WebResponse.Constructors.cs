using System.Collections.Generic;

namespace Codabix.Web;

// The responses are created empty too: by the service controller (new TResponse { Error = ..., Status = ... })
// and by the derived responses that fill their results afterwards.

public abstract partial class WebResponse
{
    /// <summary>
    /// Initializes a WebResponse object with a status of <see cref="WebResponseStatus.Success"/> and no result yet.
    /// </summary>
    protected WebResponse()
    {
    }
}

public abstract partial class WebResponse<T>
{
    protected WebResponse()
    {
    }

    protected WebResponse(WebError error) : base(error)
    {
    }
}

public abstract partial class WebBatchResponse
{
    protected WebBatchResponse()
    {
    }
}

public abstract partial class WebBatchResponse<T>
{
    protected WebBatchResponse()
    {
    }
}
