/*
 * Holds the agent settings and stores them as indented UTF-8 JSON in a per-user application data
 * folder. Load returns defaults if the file is missing, unreadable, invalid, or deserializes to
 * null. Save overwrites the whole file.
 */
using System;
using System.IO;
using System.Text;
using System.Text.Json;

internal sealed class AgentConfig
{
    public string ServerUrl { get; set; } = "";
    /// <summary>
    /// This default also applies when the key is absent from an existing JSON file.
    /// </summary>
    public string AgentName { get; set; } = Environment.MachineName;
    public string Token { get; set; } = "";
    public bool AutoStartWithWindows { get; set; } = true;

    public static string AppDir
        => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "QUATAZA", "ErpPrinterAgent");

    public static string ConfigPath => Path.Combine(AppDir, "config.json");

    public static AgentConfig Load()
    {
        try
        {
            // The folder is created even on a read-only load.
            Directory.CreateDirectory(AppDir);
            if (!File.Exists(ConfigPath)) return new AgentConfig();
            var json = File.ReadAllText(ConfigPath, Encoding.UTF8);
            return JsonSerializer.Deserialize<AgentConfig>(json) ?? new AgentConfig();
        }
        catch { return new AgentConfig(); }
    }

    public void Save()
    {
        // Unlike Load, Save catches nothing, so IO errors propagate to the caller.
        Directory.CreateDirectory(AppDir);
        var json = JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true });
        File.WriteAllText(ConfigPath, json, Encoding.UTF8);
    }
}
