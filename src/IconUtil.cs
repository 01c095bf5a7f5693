/*
 * Returns the running executable's associated icon, or the system application icon if extraction
 * fails.
 */
using System.Drawing;

internal static class IconUtil
{
    public static Icon GetAppIconOrFallback()
    {
        try
        {
            var icon = Icon.ExtractAssociatedIcon(AutoStart.GetExePath());
            if (icon != null) return icon;
        }
        catch { }

        return SystemIcons.Application;
    }
}
