using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

/// <summary>
/// Pairing and printing against the ERP server stand-in (stubs/erp_server.py), started for each
/// test on a free port.
/// </summary>
public sealed class ServerTests : IDisposable
{
    private readonly ErpServer _server = new("123456");

    public void Dispose() => _server.Dispose();

    [Fact]
    public async Task PairingStoresTokenAndSendsAgentWithPrinters()
    {
        var tray = Agent.StartTray(_server.Url, "alt");

        await tray.ApplySettingsAsync(Agent.FilledForm(_server.Url + "/", "LAGER-PC", "123456", false));

        var token = AgentConfig.Load().Token;
        Assert.NotEqual("alt", token);
        Assert.NotEqual("", token);
        var agent = Assert.Single(_server.Get("/api/agents").EnumerateArray());
        Assert.Equal("LAGER-PC", agent.GetProperty("agentName").GetString());
        Assert.Equal("PDF", agent.GetProperty("printers")[0].GetProperty("name").GetString());
        Assert.True(agent.GetProperty("printers")[0].GetProperty("isDefault").GetBoolean());
    }

    [Fact]
    public async Task WrongCodeAndChangedUrlWithoutCodeSaveNothing()
    {
        var tray = Agent.StartTray(_server.Url, "alt");

        await tray.ApplySettingsAsync(Agent.FilledForm(_server.Url, "NEU", "999999", false));
        Assert.Equal(("alt", "ALT"), (AgentConfig.Load().Token, AgentConfig.Load().AgentName));
        Assert.Contains("Ungültiger Pairing-Code", Agent.LogText);

        await tray.ApplySettingsAsync(Agent.FilledForm("http://127.0.0.1:1", "NEU", "", false));
        Assert.Equal((_server.Url, "ALT"), (AgentConfig.Load().ServerUrl, AgentConfig.Load().AgentName));
        Assert.Empty(_server.Get("/api/agents").EnumerateArray());
    }

    [Fact]
    public async Task PollPrintsQueuedJobAndReportsUnknownPrinterAsFailed()
    {
        var tray = Agent.StartTray(_server.Url, "alt");
        await tray.ApplySettingsAsync(Agent.FilledForm(_server.Url, "LAGER-PC", "123456", false));
        var printed = _server.QueueJob("PDF");
        var failed = _server.QueueJob("Gibtsnicht");

        await tray.PollAsync();
        Assert.Equal("done", _server.Get("/api/jobs/" + printed).GetProperty("status").GetString());
        Assert.Contains($"Druckauftrag {printed} gedruckt", Agent.LogText);

        await tray.PollAsync();
        var job = _server.Get("/api/jobs/" + failed);
        Assert.Equal("failed", job.GetProperty("status").GetString());
        Assert.Equal("Sumatra ExitCode=1", job.GetProperty("error").GetString());
    }
}

internal sealed class ErpServer : IDisposable
{
    private static readonly HttpClient Http = new();
    // A one-page PDF with no content.
    private static readonly byte[] Pdf = Encoding.ASCII.GetBytes(
        "%PDF-1.4\n1 0 obj<</Type/Catalog/Pages 2 0 R>>endobj\n2 0 obj<</Type/Pages/Kids[3 0 R]/Count 1>>endobj\n" +
        "3 0 obj<</Type/Page/Parent 2 0 R/MediaBox[0 0 200 200]>>endobj\ntrailer<</Root 1 0 R>>\n%%EOF\n");
    private readonly Process _process;

    public string Url { get; }

    public ErpServer(string code)
    {
        var dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "stubs", "erp_server.py"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'))!;
        var psi = new ProcessStartInfo("python3", $"\"{Path.Combine(dir, "stubs", "erp_server.py")}\" --port 0 --code {code}")
        {
            UseShellExecute = false,
            RedirectStandardOutput = true
        };
        _process = Process.Start(psi)!;
        // The first line names the address the server listens on.
        Url = Regex.Match(_process.StandardOutput.ReadLine() ?? "", @"http://\S+").Value;
    }

    public JsonElement Get(string path) => JsonDocument.Parse(Http.GetStringAsync(Url + path).Result).RootElement;

    public string QueueJob(string printer)
    {
        var res = Http.PostAsync($"{Url}/api/jobs?printer={printer}", new ByteArrayContent(Pdf)).Result;
        return JsonDocument.Parse(res.Content.ReadAsStringAsync().Result).RootElement.GetProperty("id").GetString()!;
    }

    public void Dispose() => _process.Kill();
}
