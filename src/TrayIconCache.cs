/*
 * Creates 16x16 tray icons from the application icon with a colored status dot in the bottom-right
 * corner, one per AgentState. The five known states are built up front in the constructor. Any
 * other state is built on first request and cached. Each icon wraps an unmanaged HICON, which
 * Icon.FromHandle does not own, so the handles are tracked separately and destroyed in Dispose.
 * The cache owns the returned icons, so callers should not dispose them or use them after Dispose.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;

internal sealed class TrayIconCache : IDisposable
{
    private readonly Dictionary<AgentState, Icon> _cache = new();
    private readonly Icon _baseAppIcon;
    /// <summary>
    /// These are the raw handles from GetHicon, kept so each one can be released with DestroyIcon.
    /// </summary>
    private readonly List<IntPtr> _hicons = new();

    public TrayIconCache()
    {
        _baseAppIcon = IconUtil.GetAppIconOrFallback();
        _cache[AgentState.NotConnected] = Build(AgentState.NotConnected);
        _cache[AgentState.Online] = Build(AgentState.Online);
        _cache[AgentState.Printing] = Build(AgentState.Printing);
        _cache[AgentState.Busy] = Build(AgentState.Busy);
        _cache[AgentState.Error] = Build(AgentState.Error);
    }

    public Icon GetIcon(AgentState state)
    {
        // Building and caching on a miss ensures each state creates only one handle.
        if (_cache.TryGetValue(state, out var ic)) return ic;
        ic = Build(state);
        _cache[state] = ic;
        return ic;
    }

    private Icon Build(AgentState state)
    {
        using var bmp = new Bitmap(16, 16);
        using (var g = Graphics.FromImage(bmp))
        {
            g.Clear(Color.Transparent);
            using var appIco = _baseAppIcon.ToBitmap();
            g.DrawImage(appIco, 0, 0, 16, 16);

            Color c;
            switch (state)
            {
                case AgentState.Printing: c = Color.FromArgb(45, 125, 245); break; // blau
                case AgentState.Busy: c = Color.FromArgb(255, 163, 26); break;    // orange
                case AgentState.Online: c = Color.FromArgb(33, 191, 115); break;      // gruen
                case AgentState.NotConnected: c = Color.FromArgb(224, 62, 62); break;   // rot
                // Error and any state not listed share the NotConnected red.
                default: c = Color.FromArgb(224, 62, 62); break;
            }

            using var dot = new SolidBrush(c);
            using var stroke = new Pen(Color.White, 1.4f);
            // The 6 px dot at (10,10) reaches the right and bottom edges exactly (10+6=16). The
            // white outline sets it apart from the app icon underneath.
            var r = new Rectangle(10, 10, 6, 6);
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            g.FillEllipse(dot, r);
            g.DrawEllipse(stroke, r);
        }

        // GetHicon allocates an unmanaged icon that the Bitmap does not free. The handle is
        // recorded before it is wrapped.
        var h = bmp.GetHicon();
        _hicons.Add(h);
        return Icon.FromHandle(h);
    }

    public void Dispose()
    {
        // The Icon wrappers are disposed first, then the underlying handles are destroyed. Errors
        // in either step are ignored so cleanup continues.
        foreach (var kv in _cache)
        {
            try { kv.Value.Dispose(); } catch { }
        }
        _cache.Clear();

        foreach (var h in _hicons)
        {
            try { DestroyIcon(h); } catch { }
        }
        _hicons.Clear();
    }

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool DestroyIcon(IntPtr hIcon);
}
