using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

public static class GameUtil
{
    /// <summary>
    /// Seconds a spinner waits before showing for a slow load.
    /// </summary>
    public const float LOADING_SPINNER_THRESHOLD_DURATION = 0.5f;

    private static readonly Regex s_EscapedChar = new Regex(@"\\u([0-9a-fA-F]{4})");

    public static string FormatNumber(long number)
    {
        return Core.Util.FormatNumber(number);
    }

    public static string FormatNumber(float number)
    {
        return Core.Util.FormatNumber((long)Math.Round(number));
    }

    /// <summary>
    /// A quantity string with thousands separators ("12500" becomes "12,500"); other text is
    /// left as it is.
    /// </summary>
    public static string FormatStoreCostString(this string value)
    {
        long number;
        return long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number) ? FormatNumber(number) : value;
    }

    public static bool IsNumber(this object value)
    {
        return value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint
            || value is long || value is ulong || value is float || value is double || value is decimal;
    }

    /// <summary>
    /// Names go to the server with every non-ASCII character written as \uXXXX.
    /// </summary>
    public static string EncodeNonAsciiString(string text)
    {
        if (text == null)
        {
            return null;
        }
        StringBuilder sb = new StringBuilder();
        foreach (char c in text)
        {
            if (c > 127)
            {
                sb.Append("\\u").Append(((int)c).ToString("x4"));
            }
            else
            {
                sb.Append(c);
            }
        }
        return sb.ToString();
    }

    public static string DecodeNonAsciiString(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return text;
        }
        return s_EscapedChar.Replace(text, m => ((char)int.Parse(m.Groups[1].Value, NumberStyles.HexNumber)).ToString());
    }

    public static void ApplyRecursively(this Transform transform, Action<Transform> action)
    {
        action(transform);
        foreach (Transform child in transform)
        {
            child.ApplyRecursively(action);
        }
    }

    /// <summary>
    /// How far the rect's bottom edge lies below its parent's (a scroll content below its
    /// viewport), in the rect's own units.
    /// </summary>
    public static float GetDistanceFromBottom(this RectTransform rectTransform)
    {
        Vector3[] own = new Vector3[4];
        Vector3[] parent = new Vector3[4];
        rectTransform.GetWorldCorners(own);
        ((RectTransform)rectTransform.parent).GetWorldCorners(parent);
        return (parent[0].y - own[0].y) / rectTransform.lossyScale.y;
    }

    /// <summary>
    /// Seconds until every particle system of the effect has finished: its duration plus the
    /// longest particle lifetime.
    /// </summary>
    public static float CalculateEffectLifetime(GameObject effect)
    {
        float lifetime = 0f;
        foreach (ParticleSystem ps in effect.GetComponentsInChildren<ParticleSystem>(true))
        {
            lifetime = Mathf.Max(lifetime, ps.duration + ps.startLifetime);
        }
        return lifetime;
    }
}
