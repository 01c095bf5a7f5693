using System;
using System.Diagnostics;
using System.IO;

internal static class SumatraPrinter
{
    /// <summary>
    /// Returns false with a message in error on any failure and never throws.
    /// </summary>
    public static bool PrintPdf(string pdfPath, string printerName, out string? error)
    {
        error = null;

        // The viewer is expected in the application's base directory, not the working directory.
        string sumatra = Path.Combine(AppContext.BaseDirectory, "SumatraPDF.exe");
        if (!File.Exists(sumatra))
        {
            error = "SumatraPDF.exe fehlt neben der EXE.";
            return false;
        }
        if (!File.Exists(pdfPath))
        {
            error = "PDF Datei fehlt: " + pdfPath;
            return false;
        }

        try
        {
            var psi = new ProcessStartInfo
            {
                FileName = sumatra,
                UseShellExecute = false,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                // Each value is put in double quotes, so printer names and paths with spaces
                // arrive as single arguments. A null printer name is passed as an empty argument
                // instead of being dropped, which keeps the argument order intact.
                Arguments = $"-print-to \"{printerName ?? ""}\" -silent \"{pdfPath}\""
            };

            using var p = Process.Start(psi);
            if (p == null) { error = "Sumatra Prozess konnte nicht gestartet werden."; return false; }

            // Waits at most 60 seconds, then kills the process so no hidden viewer remains.
            if (!p.WaitForExit(60000))
            {
                try { p.Kill(); } catch { }
                error = "Sumatra Timeout (60s).";
                return false;
            }

            // Any nonzero exit code counts as a failed print.
            if (p.ExitCode != 0)
            {
                error = "Sumatra ExitCode=" + p.ExitCode;
                return false;
            }

            return true;
        }
        catch (Exception ex)
        {
            error = ex.Message;
            return false;
        }
    }
}
