// Stand-in for the UniClipboard plug-in: the system clipboard is a string kept here.
public static class UniClipboard
{
    /// <summary>The clipboard's text, for the host and tests to read.</summary>
    public static string Text { get; private set; } = "";

    public static void SetText(string text) => Text = text;
}
