/*
 * Lists installed printers and flags the one whose name matches the default printer, ignoring
 * case. If either lookup fails, the result has a blank default or a partial list instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;

internal static class PrinterDiscovery
{
    public static List<WinPrinter> GetPrinters()
    {
        var list = new List<WinPrinter>();
        string defaultName = "";
        try
        {
            defaultName = new PrinterSettings().PrinterName ?? "";
        }
        catch { }

        try
        {
            foreach (string name in PrinterSettings.InstalledPrinters)
            {
                // Names that are null or whitespace are skipped.
                var n = (name ?? "").Trim();
                if (n == "") continue;

                list.Add(new WinPrinter { Name = n, IsDefault = string.Equals(n, defaultName, StringComparison.OrdinalIgnoreCase) });
            }
        }
        catch { }

        // Duplicates are removed ignoring case, keeping the first occurrence. The default printer
        // comes first, then the rest sort alphabetically. For example, "Lab", "lab" and default
        // "Office" give Office, Lab.
        return list
            .GroupBy(x => x.Name, StringComparer.OrdinalIgnoreCase)
            .Select(g => g.First())
            .OrderByDescending(x => x.IsDefault)
            .ThenBy(x => x.Name, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }
}

internal sealed class WinPrinter
{
    public string Name { get; set; } = "";
    public bool IsDefault { get; set; }
}
