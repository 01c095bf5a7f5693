using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Forms;

/// <summary>
/// The tray icon with its menu: opens the settings and pairing dialog and polls the ERP server
/// for print jobs every 3 seconds.
/// </summary>
internal sealed class TrayApp : ApplicationContext
{
    private readonly AgentConfig _cfg = AgentConfig.Load();
    private readonly TrayIconCache _icons = new();
    private readonly NotifyIcon _tray = new();
    private readonly System.Windows.Forms.Timer _pollTimer = new() { Interval = 3000 };
    private AgentState _state;
    private bool _polling;

    public TrayApp()
    {
        var menu = new ContextMenuStrip();
        // A lone & would be taken as a mnemonic, so it is doubled.
        menu.Items.Add("Pairing && Einstellungen…", null, (_, _) => ShowSettings());
        menu.Items.Add("Software-Infos", null, (_, _) =>
        {
            using var about = new AboutForm(_cfg);
            about.ShowDialog();
        });
        menu.Items.Add("Beenden", null, (_, _) => Quit());
        _tray.ContextMenuStrip = menu;
        _tray.DoubleClick += (_, _) => ShowSettings();
        SetState(AgentState.NotConnected);
        _tray.Visible = true;

        _pollTimer.Tick += async (_, _) => await PollAsync();
        _pollTimer.Start();

        Log.Info("Agent gestartet.");
        if (string.IsNullOrWhiteSpace(_cfg.Token)) ShowSettings();
    }

    private async void ShowSettings()
    {
        using var form = new PairingForm(_cfg);
        if (form.ShowDialog() == DialogResult.OK) await ApplySettingsAsync(form);
    }

    /// <summary>
    /// Pairs when a new code was typed, then stores the dialog's values. A failure is shown and
    /// logged, and nothing is saved.
    /// </summary>
    internal async Task ApplySettingsAsync(PairingForm form)
    {
        var serverUrl = form.ServerUrl.Trim();
        var agentName = form.AgentName.Trim();
        var code = form.PairingCode.Trim();

        // The existing token belongs to the old server, so a changed URL needs a new code.
        if (code == "" && !string.IsNullOrWhiteSpace(_cfg.Token) && serverUrl != _cfg.ServerUrl)
        {
            ShowError("Die Server-URL wurde geändert: dafür ist ein neuer Pairing-Code erforderlich. Nichts wurde gespeichert.");
            return;
        }

        try
        {
            var token = _cfg.Token;
            if (code != "")
            {
                SetState(AgentState.Busy);
                token = await new AgentClient(serverUrl).PairAsync(code, agentName, PrinterDiscovery.GetPrinters());
                Log.Info($"Gepairt mit {serverUrl} als {agentName}.");
            }

            _cfg.ServerUrl = serverUrl;
            _cfg.AgentName = agentName;
            _cfg.Token = token;
            _cfg.AutoStartWithWindows = form.AutoStartWithWindows;
            _cfg.Save();
            AutoStart.Apply(_cfg.AutoStartWithWindows);
        }
        catch (Exception ex)
        {
            Log.Error("Pairing/Einstellungen fehlgeschlagen: " + ex.Message);
            SetState(AgentState.Error);
            ShowError("Pairing/Einstellungen fehlgeschlagen: " + ex.Message);
        }
    }

    /// <summary>
    /// Fetches the next job, prints it and reports the result. A poll still running makes the
    /// next tick do nothing.
    /// </summary>
    internal async Task PollAsync()
    {
        if (_polling) return;
        _polling = true;
        try
        {
            if (string.IsNullOrWhiteSpace(_cfg.Token))
            {
                SetState(AgentState.NotConnected);
                return;
            }

            var client = new AgentClient(_cfg.ServerUrl, _cfg.Token);
            var job = await client.GetNextJobAsync();
            if (job == null)
            {
                SetState(AgentState.Online);
                return;
            }

            SetState(AgentState.Printing);
            Log.Info($"Druckauftrag {job.Id} für Drucker {job.Printer} empfangen.");
            var pdfPath = Path.Combine(Path.GetTempPath(), $"ErpPrinterAgent_{Guid.NewGuid():N}.pdf");
            try
            {
                File.WriteAllBytes(pdfPath, Convert.FromBase64String(job.PdfBase64));
                string? error = null;
                var ok = await Task.Run(() => SumatraPrinter.PrintPdf(pdfPath, job.Printer, out error));
                await client.ReportResultAsync(job.Id, ok, error);

                if (ok) Log.Info($"Druckauftrag {job.Id} gedruckt.");
                else Log.Error($"Druckauftrag {job.Id} fehlgeschlagen: {error}");
                SetState(ok ? AgentState.Online : AgentState.Error);
            }
            finally
            {
                File.Delete(pdfPath);
            }
        }
        catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException || ex is UnauthorizedAccessException)
        {
            // Logged once when the connection is lost rather than on every tick.
            if (_state != AgentState.NotConnected) Log.Error("Server nicht erreichbar: " + ex.Message);
            SetState(AgentState.NotConnected);
        }
        catch (Exception ex)
        {
            Log.Error("Abruf/Druck fehlgeschlagen: " + ex.Message);
            SetState(AgentState.Error);
        }
        finally
        {
            _polling = false;
        }
    }

    private void SetState(AgentState state)
    {
        _state = state;
        var label = state switch
        {
            AgentState.Online => "Online",
            AgentState.Printing => "Druckt",
            AgentState.Busy => "Beschäftigt",
            AgentState.Error => "Fehler",
            _ => "Nicht verbunden"
        };
        _tray.Icon = _icons.GetIcon(state);
        // NotifyIcon refuses texts longer than 63 characters.
        _tray.Text = $"{AppMeta.ShortProductName} – {label}".Truncate(63);
    }

    private void ShowError(string message)
        => _tray.ShowBalloonTip(10000, AppMeta.ShortProductName, message, ToolTipIcon.Error);

    private void Quit()
    {
        _pollTimer.Stop();
        _tray.Visible = false;
        _icons.Dispose();
        ExitThread();
    }
}
