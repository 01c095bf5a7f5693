/*
 * Appends local-time, second-precision INFO or ERROR lines to a UTF-8 log file in a logs folder
 * under the config directory. The folder is created on every write. All failures are swallowed, so
 * logging never throws to callers.
 */
using System;
using System.IO;
using System.Text;

internal static class Log
{
    public static string LogDir => Path.Combine(AgentConfig.AppDir, "logs");
    private static string LogFile => Path.Combine(LogDir, "agent.log");

    public static void Info(string msg) => Write("INFO", msg);
    public static void Error(string msg) => Write("ERROR", msg);

    private static void Write(string level, string msg)
    {
        try
        {
            Directory.CreateDirectory(LogDir);
            var line = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {level} {msg}";
            File.AppendAllText(LogFile, line + Environment.NewLine, Encoding.UTF8);
        }
        catch { }
    }
}
