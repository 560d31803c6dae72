using UnityEngine;

/// <summary>
/// Build settings asset that the start scene references.
/// </summary>
public class SettingsScriptableObject : ScriptableObject
{
    public int internalGameVersion;
}
