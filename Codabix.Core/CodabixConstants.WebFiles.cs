using Codabix.Configuration;

namespace Codabix;

/// <summary>
/// The folders of a project's web files and the URL paths the host (Codabix.Host, CodabixHost's static file routes)
/// serves them under:
/// <code>
/// /extensions/...  &lt;project&gt;/webfiles/extensions/...  (tenant extensions; only existing files)
/// /shared/...      &lt;project&gt;/webfiles/shared/...      (shared extensions; the folder claims every path below it)
/// /...             &lt;project&gt;/webfiles/...             (HTML framework; the folder claims every path below it)
/// </code>
/// A folder's default document is index.html (or index.htm); a file "name.gz" is served for "name" with Content-Encoding gzip.
/// </summary>
public static partial class CodabixConstants
{
    public const string WebFilesDirectoryName = CodabixProjectSettings.WebfilesFolderName;

    public const string SmsDataDirectoryName = "smsdata";

    public const string WebFilesExtensionsDirectoryName = "extensions";

    public const string WebFilesSharedDirectoryName = "shared";

    /// <summary>The HTML framework is the web files folder itself.</summary>
    public const string HtmlFrameworkDirectoryNameTarget = "";

    public const string TenantExtensionUrlPathRoot = "/" + WebFilesExtensionsDirectoryName + "/";

    public const string SharedExtensionUrlPathRoot = "/" + WebFilesSharedDirectoryName + "/";

    public const string HtmlFrameworkUrlPathRoot = "/";
}
