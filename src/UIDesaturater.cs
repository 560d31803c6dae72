using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows every graphic under it in grey, by drawing them with a greyscale material, and back in
/// color with the materials they had.
/// </summary>
public class UIDesaturater : MonoBehaviour
{
    private static Material s_DefaultGreyscale;

    [SerializeField] private Material m_GreyscaleMaterial;

    private readonly Dictionary<Graphic, Material> m_Materials = new Dictionary<Graphic, Material>();
    private bool m_Greyscaled;

    /// <summary>
    /// Greys an object, giving it a UIDesaturater if it has none.
    /// </summary>
    public static void SetDesaturated(GameObject target, bool desaturated)
    {
        UIDesaturater desaturater = target.GetComponent<UIDesaturater>();
        if (desaturater == null)
        {
            desaturater = target.AddComponent<UIDesaturater>();
        }
        desaturater.SetGreyscaled(desaturated);
    }

    public void SetGreyscaled(bool greyscaled)
    {
        if (greyscaled == m_Greyscaled)
        {
            return;
        }
        m_Greyscaled = greyscaled;
        if (greyscaled)
        {
            if (m_GreyscaleMaterial == null)
            {
                if (s_DefaultGreyscale == null)
                {
                    s_DefaultGreyscale = new Material { name = "UI/Greyscale" };
                }
                m_GreyscaleMaterial = s_DefaultGreyscale;
            }
            m_Materials.Clear();
            foreach (Graphic graphic in GetComponentsInChildren<Graphic>(true))
            {
                m_Materials[graphic] = graphic.material;
                graphic.material = m_GreyscaleMaterial;
            }
            return;
        }
        foreach (KeyValuePair<Graphic, Material> entry in m_Materials)
        {
            if (entry.Key != null)
            {
                entry.Key.material = entry.Value;
            }
        }
        m_Materials.Clear();
    }
}
