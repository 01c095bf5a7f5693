/*
 * Builds a fixed-size "about" dialog that shows product metadata, the running executable path, the
 * config file path, and the server URL and agent name from the passed-in config. A white rounded
 * panel holds everything: a gradient header with the product name and subtitle, an info block, and
 * a close button. Blank server or agent values appear as "-". The single button is used for both
 * accept and cancel, so Enter and Escape both close the dialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

internal sealed class AboutForm : Form
{
    public AboutForm(AgentConfig cfg)
    {
        Text = "Software-Infos";
        StartPosition = FormStartPosition.CenterScreen;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        ShowInTaskbar = false;
        ClientSize = new Size(620, 420);
        BackColor = Color.FromArgb(239, 243, 250);
        Font = new Font("Segoe UI", 9.5f, FontStyle.Regular);
        Icon = IconUtil.GetAppIconOrFallback();

        // The panel is inset 16 px on each side, which gives 588 by 388 px. All child coordinates
        // below are relative to this panel.
        var shell = new RoundedPanel { Left = 16, Top = 16, Width = ClientSize.Width - 32, Height = ClientSize.Height - 32, Radius = 20, FillColor = Color.White };
        Controls.Add(shell);

        // Only the top corners are rounded, so the header follows the panel's rounded top edge and
        // meets the body squarely.
        var hero = new GradientPanel { Left = 0, Top = 0, Width = shell.Width, Height = 110, Radius = 20, RadiusBottomLeft = 0, RadiusBottomRight = 0,
            ColorTop = Color.FromArgb(18, 55, 123), ColorBottom = Color.FromArgb(45, 125, 245) };
        shell.Controls.Add(hero);

        // The transparent label background lets the header's gradient show behind the text.
        var title = new Label { AutoSize = true, Left = 24, Top = 22, Text = AppMeta.ProductName, Font = new Font("Segoe UI Semibold", 15f, FontStyle.Bold), ForeColor = Color.White, BackColor = Color.Transparent };
        hero.Controls.Add(title);
        var sub = new Label { AutoSize = true, Left = 24, Top = 58, Text = "Business Print Agent für ERP-Workflows", Font = new Font("Segoe UI", 10f), ForeColor = Color.FromArgb(226, 236, 255), BackColor = Color.Transparent };
        hero.Controls.Add(sub);

        // Top 132 places this block below the 110 px header. The label has a fixed 540 by 180
        // size, so long lines wrap inside it.
        var lblInfo = new Label
        {
            Left = 24,
            Top = 132,
            Width = 540,
            Height = 180,
            ForeColor = Color.FromArgb(52, 52, 52),
            Font = new Font("Segoe UI", 10f),
            Text =
                "Software Infos\r\n\r\n" +
                $"{AppMeta.Company}\r\n" +
                $"{AppMeta.Author}\r\n" +
                $"{AppMeta.Website}\r\n\r\n" +
                $"Version: {Application.ProductVersion}\r\n" +
                $"EXE: {AutoStart.GetExePath()}\r\n" +
                $"Config: {AgentConfig.ConfigPath}\r\n" +
                $"Server: {(string.IsNullOrWhiteSpace(cfg.ServerUrl) ? "-" : cfg.ServerUrl)}\r\n" +
                $"Agent Name: {(string.IsNullOrWhiteSpace(cfg.AgentName) ? "-" : cfg.AgentName)}"
        };
        shell.Controls.Add(lblInfo);

        // This places the button at the panel's bottom right: left 588-144=444 leaves 24 px to the
        // right edge, and top 388-60=328 leaves 20 px below the button.
        var btnOk = new Button { Text = "Schließen", Width = 120, Height = 40, Left = shell.Width - 144, Top = shell.Height - 60 };
        UiStyle.StyleSecondaryButton(btnOk);
        btnOk.Click += (_, _) => Close();
        shell.Controls.Add(btnOk);

        AcceptButton = btnOk;
        CancelButton = btnOk;
    }
}
