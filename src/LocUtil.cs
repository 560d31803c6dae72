using System.Reflection;
using I2.Loc;
using UnityEngine.UI;

/// <summary>
/// Looks up localized terms and fills UI texts. A term with no translation shows as given, so
/// passing an already localized string is harmless.
/// </summary>
public static class LocUtil
{
    public static string Localize(this string term, params object[] args)
    {
        string text = string.IsNullOrEmpty(term) ? term : LocalizationManager.GetTranslation(term);
        if (string.IsNullOrEmpty(text))
        {
            text = term;
        }
        return args == null || args.Length == 0 || text == null ? text : Format(text, args);
    }

    /// <summary>
    /// Enum values and fixed names (e.g. rarity names) are terms named after the value.
    /// </summary>
    public static string LocalizeEnum(object value)
    {
        return Localize(value.ToString());
    }

    public static void AssignText(this Text text, string value)
    {
        if (text != null)
        {
            text.text = value;
        }
    }

    public static void LocalizeAndAssignText(this Text text, string term, params object[] args)
    {
        AssignText(text, Localize(term, args));
    }

    public static void LocalizeAndAssignText(this Text text, Localize.TermModification modification, string term, params object[] args)
    {
        string value = Localize(term, args);
        AssignText(text, modification == I2.Loc.Localize.TermModification.ToUpper && value != null ? value.ToUpper() : value);
    }

    /// <summary>
    /// A single anonymous object fills the placeholders named after its properties ({level}), and
    /// its property values also fill {0}, {1}... in order.
    /// </summary>
    private static string Format(string text, object[] args)
    {
        if (args.Length == 1 && args[0] != null && args[0].GetType().Name.Contains("AnonymousType"))
        {
            PropertyInfo[] properties = args[0].GetType().GetProperties();
            object[] values = new object[properties.Length];
            for (int i = 0; i < properties.Length; i++)
            {
                values[i] = properties[i].GetValue(args[0], null);
                text = text.Replace("{" + properties[i].Name + "}", values[i] == null ? string.Empty : values[i].ToString());
            }
            args = values;
        }
        return string.Format(text, args);
    }
}
