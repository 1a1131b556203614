namespace Codabix.Host.Web.Middleware.StaticFiles
{
    /// <summary>
    /// Finds the static file for the URL-decoded path segments of a request.
    /// </summary>
    public interface IStaticFileResolver
    {
        /// <summary>
        /// Finds a file.
        /// </summary>
        /// <param name="decodedSegments">The URL-decoded path segments (below the route's prefix).</param>
        /// <returns>
        /// The file, if there is one; whether the resolver claims the path (no file, but the request must not go on to
        /// the next middleware: 404); whether the path names a folder (redirect to "folder/").
        /// </returns>
        (StaticFile? file, bool isFolderContained, bool hasSubLevels) FindFile(string[] decodedSegments);
    }
}
