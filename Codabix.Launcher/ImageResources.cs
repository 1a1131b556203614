using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BackupDialogs;

/// <summary>The launcher's images: its icon, the shield of commands that need an administrator, icons of system files.</summary>
static class ImageResources
{
    /// <summary>The product's logo (the launcher's icon).</summary>
    public static ImageSource GetLogo() => BitmapFrame.Create(Application.GetResourceStream(new Uri(StringTable.aap(-1196276443))).Stream);

    /// <summary>The shield shown beside commands that run as administrator.</summary>
    public static ImageSource GetShield() =>
        Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Shield.Handle, Int32Rect.Empty, BitmapSizeOptions.FromWidthAndHeight(16, 16));

    /// <summary>The large and small icon at <paramref name="index"/> of a file's icons (icon handles).</summary>
    public static (nint Large, nint Small) GetFileIcons(string file, int index)
    {
        if (ExtractIconEx(file, index, out var large, out var small, 1) == 0)
            throw new InvalidOperationException(file);
        return (large, small);
    }

    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    static extern uint ExtractIconEx(string file, int index, out nint large, out nint small, uint count);
}
