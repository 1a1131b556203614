/*
 * The plugin registers ExcelExchange as its entity type and turns relative local workbook paths
 * into paths under the Codabix user data directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules;
using Codabix.EntityModel.Modules.Exchange;
using Codabix.Plugin;

namespace Codabix.ExcelExchangePlugin
{
    /// <summary>
    /// Represents the excel plugin.
    /// </summary>
    [CodabixPlugin( "83D31175-8E5A-4EE1-9737-D39523286248" )]
    public partial class ExcelPlugin : CodabixPlugin, ICodabixExchangeProvider, ICodabixModuleProvider, ICodabixEntityTypeProvider
    {
        #region Static fields and constructors

        /// <summary>
        /// Instance returns this field unchanged, and because it is volatile, other threads see the
        /// latest assignment.
        /// </summary>
        private static volatile ExcelPlugin instance;

        #endregion

        #region Fields and properties

        internal static ExcelPlugin Instance => instance;

        #endregion

        #region Methods

        IEnumerable<Type> ICodabixEntityTypeProvider.GetTypes()
        {
            yield return typeof( ExcelExchange );
        }

        /// <summary>
        /// Returns null or empty paths unchanged, and also any path that starts with
        /// RelativeCodabixDevicePattern, compared case-sensitively. It prefixes only a relative
        /// path of a LocalFile. For example, "Sample.xls" becomes project pattern,
        /// AppUserDataDirectoryName, Host.RelativeDataDirectory and "Sample.xls", joined by the
        /// platform separator. Rooted paths and SFTP or SCP paths pass through as given.
        /// </summary>
        private string GetLocalPathFromBase( ExcelFileType type, string path )
        {
            if( string.IsNullOrEmpty( path ) )
            {
                return path;
            }

            string extendedPattern = RelativeCodabixDevicePattern;

            if( path.StartsWith( extendedPattern, StringComparison.Ordinal ) )
            {
                return path;
            }

            if( type == ExcelFileType.LocalFile && !Path.IsPathRooted( path ) )
            {
                // Explicitly specified path is combined with Codabix datadirectory path.
                path = $@"{CodabixProjectDirPattern}{Path.DirectorySeparatorChar}{AppUserDataDirectoryName}{Path.DirectorySeparatorChar}{Host.RelativeDataDirectory}{Path.DirectorySeparatorChar}{path}";
            }

            return path;
        }
        #endregion
    }
}
