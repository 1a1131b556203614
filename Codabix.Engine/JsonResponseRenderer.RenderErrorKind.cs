internal sealed partial class JsonResponseRenderer
{
    /// <summary>
    /// The HTTP status of the rendered JSON: 200 (None), 400 (INVALID_ARGUMENT; a failed request), 500 (SERVER_ERROR).
    /// </summary>
    internal enum RenderErrorKind
    {
        None = 0,
        INVALID_ARGUMENT = 1,
        SERVER_ERROR = 2,

        // The request could not be carried out (bad JSON, login, limits): answered as a bad request.
        Error = INVALID_ARGUMENT,
    }
}
