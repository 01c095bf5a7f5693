using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

/// <summary>
/// The ERP server's agent API: pairing, fetching the next print job and reporting its result,
/// as camelCase JSON.
/// </summary>
internal sealed class AgentClient
{
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(30) };
    private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };

    private readonly string _serverUrl;
    private readonly string _token;

    public AgentClient(string serverUrl, string token = "")
    {
        // A trailing "/" is dropped so the API paths can be appended as they are.
        _serverUrl = serverUrl.TrimEnd('/');
        _token = token;
    }

    /// <summary>
    /// Returns the token the server issues for the pairing code.
    /// </summary>
    public async Task<string> PairAsync(string pairingCode, string agentName, List<WinPrinter> printers)
    {
        var json = await SendAsync(HttpMethod.Post, "/api/agent/pair", new { pairingCode, agentName, printers });
        using var doc = JsonDocument.Parse(json);
        return doc.RootElement.GetProperty("token").GetString() ?? "";
    }

    /// <summary>
    /// Returns null when the server has no job waiting (204).
    /// </summary>
    public async Task<PrintJob?> GetNextJobAsync()
    {
        var json = await SendAsync(HttpMethod.Get, "/api/agent/jobs/next", null);
        return json == "" ? null : JsonSerializer.Deserialize<PrintJob>(json, JsonOptions);
    }

    public Task ReportResultAsync(string jobId, bool success, string? error)
        => SendAsync(HttpMethod.Post, $"/api/agent/jobs/{Uri.EscapeDataString(jobId)}/result", new { success, error });

    /// <summary>
    /// A non-2xx answer throws with the server's error text: UnauthorizedAccessException for 401
    /// (unknown token), InvalidOperationException otherwise. An unreachable server throws
    /// HttpRequestException.
    /// </summary>
    private async Task<string> SendAsync(HttpMethod method, string path, object? body)
    {
        using var req = new HttpRequestMessage(method, _serverUrl + path);
        if (_token != "") req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _token);
        if (body != null) req.Content = new StringContent(JsonSerializer.Serialize(body, JsonOptions), Encoding.UTF8, "application/json");

        using var res = await Http.SendAsync(req);
        var text = await res.Content.ReadAsStringAsync();
        if (res.IsSuccessStatusCode) return text;

        string? message;
        try { message = JsonDocument.Parse(text).RootElement.GetProperty("error").GetString(); }
        catch { message = text; }
        if (string.IsNullOrWhiteSpace(message)) message = $"HTTP {(int)res.StatusCode} {res.ReasonPhrase}";

        if (res.StatusCode == HttpStatusCode.Unauthorized) throw new UnauthorizedAccessException(message);
        throw new InvalidOperationException(message);
    }
}

internal sealed class PrintJob
{
    public string Id { get; set; } = "";
    public string Printer { get; set; } = "";
    public string PdfBase64 { get; set; } = "";
}
