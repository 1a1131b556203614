using System.Windows;

namespace BackupDialogs
{
    public partial class BackupApp : Application
    {
    }
}
