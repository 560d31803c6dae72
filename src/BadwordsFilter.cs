using System.Text;

/// <summary>
/// Finds listed words in a name, ignoring case and anything that isn't a letter, so spaces or
/// dots between the letters don't hide a word.
/// </summary>
public static class BadwordsFilter
{
    private static readonly string[] s_Words =
    {
        "fuck", "shit", "cunt", "bitch", "asshole", "bastard", "dick", "cock", "pussy", "whore", "slut", "wanker"
    };

    public static bool ContainsBadWords(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return false;
        }
        StringBuilder letters = new StringBuilder();
        foreach (char c in text.ToLowerInvariant())
        {
            if (char.IsLetter(c))
            {
                letters.Append(c);
            }
        }
        string plain = letters.ToString();
        foreach (string word in s_Words)
        {
            if (plain.Contains(word))
            {
                return true;
            }
        }
        return false;
    }
}
