// Stand-in for the UniPasteBoard clipboard plugin: the clipboard is kept in memory.
public static class UniPasteBoard
{
    static string clipBoard = "";
    public static void SetClipBoardString(string text) { clipBoard = text ?? ""; }
    public static string GetClipBoardString() { return clipBoard; }
}
