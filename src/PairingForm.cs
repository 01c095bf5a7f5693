/*
 * A fixed-size WinForms dialog shows the stored AgentConfig values and collects the server URL,
 * agent name, pairing code and an autostart choice, which are read back through its public
 * properties. The constructor sizes a rounded white card and then fills it through the header,
 * left pane, right pane and footer builders. When the config already holds a token, the code box
 * shows a mask, and PairingCode reports an empty string until the user replaces it. The rest of
 * the file is support code: button styling, custom-painted panels and a badge that share a
 * rounded-rectangle path builder, and a string truncation helper.
 */
using System.Diagnostics;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Windows.Forms;

internal sealed class PairingForm : Form
{
    private readonly AgentConfig _cfg;
    /// <summary>
    /// Fixed at construction from the config token; it chooses the badge text and colors and
    /// decides whether the code box is masked.
    /// </summary>
    private readonly bool _hasExistingPairing;

    public string ServerUrl => _tbServer.Text;
    public string AgentName => _tbAgent.Text;
    /// <summary>
    /// Returns an empty string while the mask is shown, so the eight asterisks are never reported
    /// as a code; typed text is returned untrimmed.
    /// </summary>
    public string PairingCode
    {
        get
        {
            if (_pairingPlaceholderActive) return "";
            return _tbCode.Text;
        }
    }
    public bool AutoStartWithWindows => _cbAutostart.Checked;

    /// <summary>
    /// Set by ApplyMaskedPairingPlaceholder and cleared by the code box's Enter handler.
    /// </summary>
    private bool _pairingPlaceholderActive;

    private readonly RoundedPanel _card = new RoundedPanel();
    private readonly TextBox _tbServer = new();
    private readonly TextBox _tbAgent = new();
    private readonly TextBox _tbCode = new();
    private readonly CheckBox _cbAutostart = new();
    private readonly Button _btnOk = new();
    private readonly Button _btnCancel = new();
    private readonly Button _btnOpenLogs = new();
    /// <summary>
    /// Assigned in BuildHeader, which the constructor calls before anything reads the badge.
    /// </summary>
    private StatusBadge _statusBadge = null!;

    public PairingForm(AgentConfig cfg)
    {
        _cfg = cfg;
        // A null, empty or whitespace-only token counts as no existing pairing.
        _hasExistingPairing = !string.IsNullOrWhiteSpace(cfg.Token);

        Text = $"{AppMeta.ProductName} – Pairing & Einstellungen";
        StartPosition = FormStartPosition.CenterScreen;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        ShowInTaskbar = true;
        DoubleBuffered = true;
        Font = new Font("Segoe UI", 9.5f, FontStyle.Regular);
        BackColor = Color.FromArgb(238, 242, 248);
        ClientSize = new Size(920, 640);
        Icon = IconUtil.GetAppIconOrFallback();

        // The card is inset 16 px on every side, giving 888 × 608 inside the 920 × 640 client
        // area; BuildHeader and BuildFooter read _card.Width, so it must be set before they run.
        _card.Left = 16;
        _card.Top = 16;
        _card.Width = ClientSize.Width - 32;
        _card.Height = ClientSize.Height - 32;
        _card.Radius = 24;
        _card.FillColor = Color.White;
        Controls.Add(_card);

        BuildHeader();
        BuildLeftPane();
        BuildRightPane();
        BuildFooter();

        // Enter clicks OK and Escape clicks Cancel; both handlers set DialogResult and close the
        // form.
        AcceptButton = _btnOk;
        CancelButton = _btnCancel;
    }

    private void BuildHeader()
    {
        // Only the top corners are rounded, matching the card's 24 px radius, so the header sits
        // flush against the card body below it.
        var head = new GradientPanel
        {
            Left = 0,
            Top = 0,
            Width = _card.Width,
            Height = 138,
            Radius = 24,
            RadiusBottomLeft = 0,
            RadiusBottomRight = 0,
            ColorTop = Color.FromArgb(14, 50, 118),
            ColorBottom = Color.FromArgb(42, 122, 245)
        };
        _card.Controls.Add(head);

        var title = new Label
        {
            Text = AppMeta.ProductName,
            AutoSize = true,
            Left = 28,
            Top = 24,
            Font = new Font("Segoe UI Semibold", 18f, FontStyle.Bold),
            ForeColor = Color.White,
            BackColor = Color.Transparent
        };
        head.Controls.Add(title);

        var subtitle = new Label
        {
            Text = "Professioneller Drucker-Agent für ERP-Workflows, Netzwerkdruck und Tray-Betrieb.",
            AutoSize = true,
            Left = 28,
            Top = 66,
            Font = new Font("Segoe UI", 10.5f, FontStyle.Regular),
            ForeColor = Color.FromArgb(227, 237, 255),
            BackColor = Color.Transparent
        };
        head.Controls.Add(subtitle);

        // With the 888 px header, Left is 678, so the 160 px badge ends at 838 and leaves 50 px of
        // gradient on its right.
        _statusBadge = new StatusBadge
        {
            Left = head.Width - 210,
            Top = 28,
            Width = 160,
            Height = 34
        };
        _statusBadge.SetStyle(
            _hasExistingPairing ? "Bereits gepairt" : "Noch nicht gepairt",
            _hasExistingPairing ? Color.FromArgb(223, 246, 229) : Color.FromArgb(255, 236, 209),
            _hasExistingPairing ? Color.FromArgb(22, 95, 44) : Color.FromArgb(126, 67, 0)
        );
        head.Controls.Add(_statusBadge);
    }

    private void BuildLeftPane()
    {
        var pane = new Panel
        {
            Left = 28,
            Top = 162,
            Width = 560,
            Height = 350,
            BackColor = Color.Transparent
        };
        _card.Controls.Add(pane);

        // The doubled ampersand displays as a single "&" because the label treats a single "&" as
        // a mnemonic marker.
        var lblSectionTitle = new Label
        {
            Text = "Verbindung && Konfiguration",
            AutoSize = true,
            Left = 0,
            Top = 0,
            Font = new Font("Segoe UI Semibold", 14f, FontStyle.Bold),
            ForeColor = Color.FromArgb(20, 20, 20)
        };
        pane.Controls.Add(lblSectionTitle);

        var lblHint = new Label
        {
            Text = "Bei bestehendem Pairing wird der Pairing-Code nur maskiert angezeigt. Ohne neuen Code bleiben vorhandene Zugangsdaten erhalten.",
            Left = 0,
            Top = 34,
            Width = 540,
            Height = 42,
            ForeColor = Color.FromArgb(96, 96, 96)
        };
        pane.Controls.Add(lblHint);

        var inputCard = new RoundedPanel
        {
            Left = 0,
            Top = 92,
            Width = 540,
            Height = 220,
            Radius = 20,
            FillColor = Color.FromArgb(248, 250, 254),
            BorderColor = Color.FromArgb(224, 230, 240),
            BorderSize = 1
        };
        pane.Controls.Add(inputCard);

        // Each label sits at the given top with its text box 22 px below, and the rows are 68 px
        // apart to fit the 220 px input card.
        CreateField(inputCard, 20, 20, "Server URL", _tbServer, "https://dein-server.tld");
        CreateField(inputCard, 20, 88, "Agent Name", _tbAgent, "z. B. OFFICE-PC-01");
        CreateField(inputCard, 20, 156, "Pairing Code", _tbCode, "z. B. 123456");

        // A null server URL becomes empty, and an empty or whitespace agent name falls back to the
        // machine name.
        _tbServer.Text = _cfg.ServerUrl ?? "";
        _tbAgent.Text = string.IsNullOrWhiteSpace(_cfg.AgentName) ? Environment.MachineName : _cfg.AgentName;

        _tbCode.UseSystemPasswordChar = true;
        // On focus, a visible mask is cleared so the user types into an empty box and PairingCode
        // starts returning the typed text.
        _tbCode.Enter += (_, _) =>
        {
            if (_pairingPlaceholderActive)
            {
                _tbCode.Clear();
                _pairingPlaceholderActive = false;
            }
        };
        // Leaving the box empty brings the mask back only for an existing pairing; without one,
        // the box simply stays empty.
        _tbCode.Leave += (_, _) =>
        {
            if (_hasExistingPairing && string.IsNullOrWhiteSpace(_tbCode.Text))
            {
                ApplyMaskedPairingPlaceholder();
            }
        };

        if (_hasExistingPairing)
        {
            ApplyMaskedPairingPlaceholder();
        }


        // Top 326 places the checkbox below the input card, which ends at 312, and still inside
        // the 350 px pane.
        _cbAutostart.Text = "Mit Windows starten (Autostart)";
        _cbAutostart.Checked = _cfg.AutoStartWithWindows;
        _cbAutostart.AutoSize = true;
        _cbAutostart.Left = 0;
        _cbAutostart.Top = 326;
        _cbAutostart.ForeColor = Color.FromArgb(45, 45, 45);
        pane.Controls.Add(_cbAutostart);
    }

    private void BuildRightPane()
    {
        // The left pane spans 28 to 588, so starting at 615 leaves a 27 px gap, and 615 + 265 =
        // 880 stays inside the 888 px card.
        var side = new RoundedPanel
        {
            Left = 615,
            Top = 162,
            Width = 265,
            Height = 350,
            Radius = 20,
            FillColor = Color.FromArgb(248, 250, 254),
            BorderColor = Color.FromArgb(224, 230, 240),
            BorderSize = 1
        };
        _card.Controls.Add(side);

        var sideTitle = new Label
        {
            Text = "Business Infos",
            AutoSize = true,
            Left = 18,
            Top = 18,
            Font = new Font("Segoe UI Semibold", 13f, FontStyle.Bold),
            ForeColor = Color.FromArgb(24, 24, 24)
        };
        side.Controls.Add(sideTitle);

        var businessBox = new Label
        {
            Left = 18,
            Top = 54,
            Width = 220,
            Height = 126,
            ForeColor = Color.FromArgb(68, 68, 68),
            Font = new Font("Segoe UI", 9.75f),
            Text =
                "Software Infos\r\n" +
                "\r\n" +
                AppMeta.Company + "\r\n" +
                AppMeta.Author + "\r\n" +
                AppMeta.Website + "\r\n" +
                "\r\n" +
                "Version: " + Application.ProductVersion
        };
        side.Controls.Add(businessBox);

        // Kleine Info-Karte unter Business Infos
        var noteCard = new RoundedPanel
        {
            Left = 18,
            Top = 190,
            Width = 228,
            Height = 118,
            Radius = 16,
            FillColor = Color.White,
            BorderColor = Color.FromArgb(229, 233, 240),
            BorderSize = 1
        };
        side.Controls.Add(noteCard);

        var noteTitle = new Label
        {
            Text = "Status / Hinweis",
            AutoSize = true,
            Left = 14,
            Top = 14,
            Font = new Font("Segoe UI Semibold", 10.5f, FontStyle.Bold),
            ForeColor = Color.FromArgb(28, 28, 28)
        };
        noteCard.Controls.Add(noteTitle);

        var noteText = new Label
        {
            Left = 14,
            Top = 40,
            Width = 198,
            Height = 64,
            ForeColor = Color.FromArgb(88, 88, 88),
            Text = "Wenn die Server-URL geändert wird, ist aus Sicherheitsgründen ein neuer Pairing-Code erforderlich."
        };
        noteCard.Controls.Add(noteText);
    }

    private void BuildFooter()
    {
        // Top 548 plus height 56 ends at 604, inside the 608 px card, and the width keeps the 28
        // px margin on both sides.
        var footer = new Panel
        {
            Left = 28,
            Top = 548,
            Width = _card.Width - 56,
            Height = 56,
            BackColor = Color.Transparent
        };
        _card.Controls.Add(footer);

        var footerLabel = new Label
        {
            Text = $"{AppMeta.Company} · {AppMeta.ProductName}",
            AutoSize = true,
            Left = 0,
            Top = 18,
            ForeColor = Color.FromArgb(113, 113, 113)
        };
        footer.Controls.Add(footerLabel);

        _btnOpenLogs.Text = "Logs";
        _btnOpenLogs.Width = 100;
        _btnOpenLogs.Height = 40;
        _btnOpenLogs.Top = 8;
        UiStyle.StyleGhostButton(_btnOpenLogs);
        // The folder is created before it is opened so the shell never gets a missing path; any
        // failure is swallowed and the click does nothing.
        _btnOpenLogs.Click += (_, _) =>
        {
            try
            {
                Directory.CreateDirectory(Log.LogDir);
                Process.Start(new ProcessStartInfo
                {
                    FileName = Log.LogDir,
                    UseShellExecute = true
                });
            }
            catch { }
        };
        footer.Controls.Add(_btnOpenLogs);

        _btnCancel.Text = "Abbrechen";
        _btnCancel.Width = 120;
        _btnCancel.Height = 40;
        _btnCancel.Top = 8;
        UiStyle.StyleSecondaryButton(_btnCancel);
        _btnCancel.Click += (_, _) =>
        {
            DialogResult = DialogResult.Cancel;
            Close();
        };
        footer.Controls.Add(_btnCancel);

        _btnOk.Text = "Pairing starten";
        _btnOk.Width = 150;
        _btnOk.Height = 40;
        _btnOk.Top = 8;
        UiStyle.StylePrimaryButton(_btnOk);
        _btnOk.Click += (_, _) =>
        {
            DialogResult = DialogResult.OK;
            Close();
        };
        footer.Controls.Add(_btnOk);

        // Buttons are laid out right to left with 12 px gaps: on the 832 px footer, OK starts at
        // 682, Cancel at 550 and Logs at 438.
        _btnOk.Left = footer.Width - _btnOk.Width;
        _btnCancel.Left = _btnOk.Left - 12 - _btnCancel.Width;
        _btnOpenLogs.Left = _btnCancel.Left - 12 - _btnOpenLogs.Width;
    }

    /// <summary>
    /// Puts eight asterisks in the box and sets the flag that makes PairingCode return an empty
    /// string; clearing the selection keeps the mask from appearing highlighted.
    /// </summary>
    private void ApplyMaskedPairingPlaceholder()
    {
        _tbCode.Text = "********";
        _pairingPlaceholderActive = true;
        _tbCode.SelectionStart = 0;
        _tbCode.SelectionLength = 0;
    }
    /// <summary>
    /// Boxes are 498 px wide, which is the 540 px input card minus 20 px margins on both sides
    /// minus 2 px. Reading tb.Handle creates the window handle so the cue banner can be sent before
    /// the box is added to its parent.
    /// </summary>
    private static void CreateField(Control parent, int left, int top, string labelText, TextBox tb, string placeholder)
    {
        var label = new Label
        {
            Text = labelText,
            AutoSize = true,
            Left = left,
            Top = top,
            ForeColor = Color.FromArgb(52, 52, 52),
            Font = new Font("Segoe UI Semibold", 9f, FontStyle.Bold)
        };
        parent.Controls.Add(label);

        tb.Left = left;
        tb.Top = top + 22;
        tb.Width = 498;
        tb.Height = 30;
        tb.BorderStyle = BorderStyle.FixedSingle;
        tb.BackColor = Color.White;
        tb.ForeColor = Color.FromArgb(24, 24, 24);
        // The placeholder is the box's Win32 cue banner; where that is not available no hint
        // shows.
        try { SendMessage(tb.Handle, EM_SETCUEBANNER, IntPtr.Zero, placeholder); } catch { }
        parent.Controls.Add(tb);
    }

    private const int EM_SETCUEBANNER = 0x1501;

    /// <summary>
    /// CharSet.Unicode marshals lParam as a UTF-16 string, the form the cue-banner message expects.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, string lParam);
}

/// <summary>
/// Each style flattens the button, sets border, colors and font, and shows a hand cursor; they
/// differ only in those values.
/// </summary>
internal static class UiStyle
{
    public static void StylePrimaryButton(Button b)
    {
        b.FlatStyle = FlatStyle.Flat;
        b.FlatAppearance.BorderSize = 0;
        b.BackColor = Color.FromArgb(45, 125, 245);
        b.ForeColor = Color.White;
        b.Font = new Font("Segoe UI Semibold", 10f, FontStyle.Bold);
        b.Cursor = Cursors.Hand;
    }

    public static void StyleSecondaryButton(Button b)
    {
        b.FlatStyle = FlatStyle.Flat;
        b.FlatAppearance.BorderSize = 1;
        b.FlatAppearance.BorderColor = Color.FromArgb(210, 216, 225);
        b.BackColor = Color.White;
        b.ForeColor = Color.FromArgb(30, 30, 30);
        b.Font = new Font("Segoe UI", 10f, FontStyle.Regular);
        b.Cursor = Cursors.Hand;
    }

    public static void StyleGhostButton(Button b)
    {
        b.FlatStyle = FlatStyle.Flat;
        b.FlatAppearance.BorderSize = 1;
        b.FlatAppearance.BorderColor = Color.FromArgb(226, 232, 240);
        b.BackColor = Color.FromArgb(247, 250, 255);
        b.ForeColor = Color.FromArgb(40, 76, 137);
        b.Font = new Font("Segoe UI Semibold", 9.5f, FontStyle.Bold);
        b.Cursor = Cursors.Hand;
    }
}

/// <summary>
/// A pill-shaped label: SetStyle stores text and colors and calls Invalidate, so the next paint
/// shows them.
/// </summary>
internal sealed class StatusBadge : Panel
{
    private string _text = "";
    private Color _fill = Color.FromArgb(223, 246, 229);
    private Color _textColor = Color.FromArgb(22, 95, 44);

    public StatusBadge()
    {
        DoubleBuffered = true;
        BackColor = Color.Transparent;
    }

    public void SetStyle(string text, Color fill, Color textColor)
    {
        _text = text;
        _fill = fill;
        _textColor = textColor;
        Invalidate();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;

        // Width − 1 and Height − 1 keep the right and bottom edges inside the client area; a 16 px
        // radius on a 34 px badge nearly fills its height, giving round ends.
        using var path = DrawingUtil.CreateRoundRect(new Rectangle(0, 0, Width - 1, Height - 1), 16);
        using var brush = new SolidBrush(_fill);
        e.Graphics.FillPath(brush, path);

        using var sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
        // The font and brushes are created on each paint and disposed at the end of the method.
        using var font = new Font("Segoe UI Semibold", 9f, FontStyle.Bold);
        using var textBrush = new SolidBrush(_textColor);
        e.Graphics.DrawString(_text, font, textBrush, ClientRectangle, sf);
    }
}

/// <summary>
/// Paints the rounded fill, then the border only when BorderSize is above zero, then calls
/// base.OnPaint.
/// </summary>
internal sealed class RoundedPanel : Panel
{
    public int Radius { get; set; } = 18;
    public Color FillColor { get; set; } = Color.White;
    public Color BorderColor { get; set; } = Color.Transparent;
    public int BorderSize { get; set; } = 0;

    public RoundedPanel()
    {
        DoubleBuffered = true;
        BackColor = Color.Transparent;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
        using var path = DrawingUtil.CreateRoundRect(new Rectangle(0, 0, Width - 1, Height - 1), Radius);
        using var brush = new SolidBrush(FillColor);
        e.Graphics.FillPath(brush, path);

        if (BorderSize > 0)
        {
            using var pen = new Pen(BorderColor, BorderSize);
            e.Graphics.DrawPath(pen, path);
        }

        // Calling the base last lets Paint handlers draw over the rounded background.
        base.OnPaint(e);
    }
}

/// <summary>
/// Bottom radii of −1 mean "use Radius"; zero or more overrides that corner, which is how the
/// header gets square bottom corners.
/// </summary>
internal sealed class GradientPanel : Panel
{
    public int Radius { get; set; }
    public Color ColorTop { get; set; } = Color.FromArgb(18, 55, 123);
    public Color ColorBottom { get; set; } = Color.FromArgb(45, 125, 245);
    public int RadiusBottomLeft { get; set; } = -1;
    public int RadiusBottomRight { get; set; } = -1;

    public GradientPanel()
    {
        DoubleBuffered = true;
        BackColor = Color.Transparent;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
        var rect = new Rectangle(0, 0, Width - 1, Height - 1);

        int bottomLeft = RadiusBottomLeft >= 0 ? RadiusBottomLeft : Radius;
        int bottomRight = RadiusBottomRight >= 0 ? RadiusBottomRight : Radius;

        using var path = DrawingUtil.CreateCustomRoundRect(rect, Radius, Radius, bottomRight, bottomLeft);
        // The gradient runs horizontally, so ColorTop appears on the left edge and ColorBottom on
        // the right.
        using var brush = new LinearGradientBrush(rect, ColorTop, ColorBottom, LinearGradientMode.Horizontal);
        e.Graphics.FillPath(brush, path);

        base.OnPaint(e);
    }
}

internal static class DrawingUtil
{
    public static GraphicsPath CreateRoundRect(Rectangle rect, int radius)
        => CreateCustomRoundRect(rect, radius, radius, radius, radius);

    /// <summary>
    /// Radii are doubled into arc diameters, and negative radii are clamped to zero. Corners are
    /// visited clockwise from top-left, with arcs starting at 180°, 270°, 0° and 90°. A zero corner
    /// adds a zero-length line at the corner point so the path turns square there, and CloseFigure
    /// joins the last corner back to the first. Example: rect 0,0,887,137 with radii 24,24,0,0 puts
    /// arcs in the 0–48 and 839–887 boxes at the top and plain points at (887,137) and (0,137).
    /// </summary>
    public static GraphicsPath CreateCustomRoundRect(Rectangle rect, int topLeft, int topRight, int bottomRight, int bottomLeft)
    {
        var path = new GraphicsPath();
        int tlD = Math.Max(0, topLeft * 2);
        int trD = Math.Max(0, topRight * 2);
        int brD = Math.Max(0, bottomRight * 2);
        int blD = Math.Max(0, bottomLeft * 2);

        path.StartFigure();
        if (tlD > 0) path.AddArc(rect.Left, rect.Top, tlD, tlD, 180, 90);
        else path.AddLine(rect.Left, rect.Top, rect.Left, rect.Top);

        if (trD > 0) path.AddArc(rect.Right - trD, rect.Top, trD, trD, 270, 90);
        else path.AddLine(rect.Right, rect.Top, rect.Right, rect.Top);

        if (brD > 0) path.AddArc(rect.Right - brD, rect.Bottom - brD, brD, brD, 0, 90);
        else path.AddLine(rect.Right, rect.Bottom, rect.Right, rect.Bottom);

        if (blD > 0) path.AddArc(rect.Left, rect.Bottom - blD, blD, blD, 90, 90);
        else path.AddLine(rect.Left, rect.Bottom, rect.Left, rect.Bottom);

        path.CloseFigure();
        return path;
    }
}

internal static class StringExt
{
    /// <summary>
    /// Null or empty input is returned unchanged; otherwise only the first max characters are kept,
    /// e.g. "ABCDEF" with max 4 gives "ABCD". A negative max makes Substring throw
    /// ArgumentOutOfRangeException.
    /// </summary>
    public static string Truncate(this string s, int max)
    {
        if (string.IsNullOrEmpty(s)) return s;
        return s.Length <= max ? s : s.Substring(0, max);
    }
}
