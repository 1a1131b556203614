/*
 * Base for per-item results, carrying a Status that defaults to 200 unless changed.
 */
using System.Text.Json.Serialization;

namespace Codabix.Web;

public abstract class WebResult : WebBaseResult
{
    private int _status;

    public WebResult() : base()
    {
        Status = 200; 
    }

    public int Status
    {
        get => _status;
        set => _status = value;
    }
}
