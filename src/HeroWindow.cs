using UnityEngine;

/// <summary>
/// A window showing one hero's 3D model at its anchor, seen by its own camera; loading another
/// hero unloads the previous one.
/// </summary>
public class HeroWindow : MonoBehaviour
{
    public Transform m_HeroAnchor;
    public Camera m_Camera;
    public float m_Scale = 1f;

    int m_LoadedClassID = -1;

    public virtual void LoadHero(GSCharacter character)
    {
        if (m_LoadedClassID >= 0)
            MenuModelLoader.Unload3DModel(m_LoadedClassID);
        m_LoadedClassID = character.classID;
        gameObject.SetActive(true);
        MenuModelLoader.Load3DModel(character.classID, m_HeroAnchor, Vector3.zero, Quaternion.identity, m_Scale, m_Camera, gameObject);
    }
}
