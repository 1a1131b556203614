using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using IPS7Lnk.Advanced.ProjectModel;
using IPS7Lnk.Advanced.ProjectModel.Storage;

/// <summary>
/// An implementation of a factory for SIMATIC PLC project store directory objects.
/// </summary>
internal sealed partial class SiemensStoreDirectoryFactory : PlcProjectStoreDirectoryFactory
{
    #region 私有字段

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static SiemensStoreDirectoryFactory instance;

    #endregion

    /// <summary>
    /// Initializes a new instance of the <see cref="SiemensStoreDirectoryFactory"/> class.
    /// </summary>
    internal SiemensStoreDirectoryFactory()
        : base(DefaultProjectFileFormat.GetFormatType())
    { }

    /// <summary>
    /// Creates a <see cref="IPlcProjectStore"/> object based on a <see cref="PlcProjectStorage"/> object.
    /// </summary>
    /// <param name="storage">The storage of the project.</param>
    /// <returns>A <see cref="IPlcProjectStore"/> object for the specified storage object.</returns>
    public override IPlcProjectStore Create(PlcProjectStorage storage)
    {
        Guard.ArgumentNotNull(storage, ResourceStrings.GetString(-1055687293), false);

        if (storage.Type == PlcProjectStorageType.File)
        {
            PlcProjectFileFormat format = (storage as IPlcProjectFileStorage)?.Format;

            if (format == null && storage.Extension != null)
            {
                string storageExtension = storage.Extension.TrimStart('.').ToLowerInvariant();

                foreach (IPlcProjectFileFormatType type in base.SupportedFormatTypes.OfType<IPlcProjectFileFormatType>())
                {
                    if (type.Extension == storageExtension)
                    {
                        format = type.Create() as PlcProjectFileFormat;

                        if (format != null)
                        {
                            break;
                        }
                    }
                }
            }

            if (format == null)
            {
                return null;
            }
            else
            {
                PlcProjectStorage parentStorage = storage.Parent;

                if (format is DefaultProjectFileFormat && parentStorage != null && parentStorage.Type == PlcProjectStorageType.Directory)
                {
                    return new Step7ProjectStore(parentStorage);
                }
            }
        }

        return null;
    }
}
