namespace Codabix.Web;

public enum WebResponseStatus
{
    Success = 0
    , Error = 1
    , PartialSuccess = 2
    , Partial = PartialSuccess // the name the REST plugin uses
}
