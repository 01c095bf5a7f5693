/// <summary>
/// AgentState lists five agent conditions, and AppMeta holds the fixed product, publisher and
/// website strings and the autostart value name shared across the app.
/// </summary>
internal enum AgentState { NotConnected, Online, Printing, Busy, Error }
internal static class AppMeta
{
    public const string ProductName = "ERP Printer Agent by Nordlicht Systems";
    public const string Company = "Nordlicht Systems";
    public const string Author = "Max Beispiel";
    public const string Website = "www.nordlicht-systems.example";
    public const string ShortProductName = "ERP Printer Agent";
    public const string RunValueName = "ERPPrinterAgent";
}
