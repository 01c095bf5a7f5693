/*
 * Switches starting with Windows for the current user. It writes or deletes a value under the
 * per-user Run key whose data is the quoted path of the running executable.
 */
using System;
using Microsoft.Win32;

internal static class AutoStart
{
    private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

    public static string GetExePath()
    {
        // This falls back to the WinForms executable path when the main module or its file name is
        // unavailable.
        return System.Diagnostics.Process.GetCurrentProcess().MainModule?.FileName
               ?? System.Windows.Forms.Application.ExecutablePath;
    }

    public static void Apply(bool enable)
    {
        var exe = GetExePath();
        // The key is opened writable, or created if missing. Only Apply throws when neither works.
        using var key = Registry.CurrentUser.OpenSubKey(RunKey, true) ?? Registry.CurrentUser.CreateSubKey(RunKey, true);
        if (key == null) throw new Exception("Registry Run-Key konnte nicht geöffnet/erstellt werden.");

        // The quotes keep a path with spaces as one command. The value is overwritten each time,
        // so a moved executable gets updated.
        if (enable) key.SetValue(AppMeta.RunValueName, $"\"{exe}\"");
        else Remove();
    }

    public static void Remove()
    {
        using var key = Registry.CurrentUser.OpenSubKey(RunKey, true) ?? Registry.CurrentUser.CreateSubKey(RunKey, true);
        if (key == null) return;
        if (key.GetValue(AppMeta.RunValueName) != null) key.DeleteValue(AppMeta.RunValueName, false);
    }
}
