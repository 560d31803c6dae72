using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs color fades of renderer materials: each FadeTarget moves one material slot's color from a
/// start to an end color after a delay, over a duration. The behaviour is made on first use and
/// advances every running fade each frame.
/// </summary>
public class FadeBehaviour : MonoBehaviour
{
    /// <summary>
    /// The shader a faded material is drawn with.
    /// </summary>
    public const string DEFAULT_FADE_SHADER = "Custom/UnlitFade";

    private static FadeBehaviour s_Instance;
    private readonly List<FadeTarget> m_Fades = new List<FadeTarget>();

    public class FadeDetails
    {
        public Color startColor;
        public Color endColor;
        public float delay;
        public float duration;
        /// <summary>
        /// Shapes the progress: 1 is even, above 1 starts slow, below 1 starts fast.
        /// </summary>
        public float exponent;

        public FadeDetails(Color startColor, Color endColor, float delay, float duration, float exponent)
        {
            this.startColor = startColor;
            this.endColor = endColor;
            this.delay = delay;
            this.duration = duration;
            this.exponent = exponent;
        }
    }

    public class FadeTarget
    {
        private readonly Renderer m_Renderer;
        private readonly int m_MaterialIndex;
        private readonly string m_FadeShader;
        private Material m_Material;
        private FadeDetails m_Details;
        private Color m_From;
        private float m_Time;

        public FadeTarget(Renderer renderer, int materialIndex, string fadeShader)
        {
            m_Renderer = renderer;
            m_MaterialIndex = materialIndex;
            m_FadeShader = fadeShader;
        }

        /// <summary>
        /// With restart the fade begins at its start color; otherwise it goes on from the color
        /// the material has now.
        /// </summary>
        public void StartFade(FadeDetails details, bool restart)
        {
            if (m_Material == null)
            {
                // The slot gets its own material, drawn with the fade shader, so shared materials stay untouched.
                Material[] materials = m_Renderer.materials;
                m_Material = new Material(materials[m_MaterialIndex]) { name = m_FadeShader };
                materials[m_MaterialIndex] = m_Material;
                m_Renderer.materials = materials;
            }
            m_Details = details;
            m_From = restart ? details.startColor : m_Material.color;
            m_Time = 0f;
            m_Material.color = m_From;
            Runner().Add(this);
        }

        /// <summary>
        /// The same fade the other way: from the material's color now back to the fade's start.
        /// </summary>
        public FadeDetails InstantiateReverseFade(FadeDetails details)
        {
            Color now = m_Material != null ? m_Material.color : details.endColor;
            return new FadeDetails(now, details.startColor, details.delay, details.duration, details.exponent);
        }

        internal bool Step(float deltaTime)
        {
            if (m_Renderer == null)
            {
                return true;
            }
            m_Time += deltaTime;
            float t = m_Time - m_Details.delay;
            if (t < 0f)
            {
                return false;
            }
            float p = m_Details.duration > 0f ? Mathf.Clamp01(t / m_Details.duration) : 1f;
            m_Material.color = Color.Lerp(m_From, m_Details.endColor, Mathf.Pow(p, m_Details.exponent));
            return p >= 1f;
        }
    }

    private static FadeBehaviour Runner()
    {
        if (s_Instance == null)
        {
            GameObject go = new GameObject("FadeBehaviour");
            DontDestroyOnLoad(go);
            s_Instance = go.AddComponent<FadeBehaviour>();
        }
        return s_Instance;
    }

    private void Add(FadeTarget fade)
    {
        if (!m_Fades.Contains(fade))
        {
            m_Fades.Add(fade);
        }
    }

    private void Update()
    {
        m_Fades.RemoveAll(fade => fade.Step(Time.deltaTime));
    }
}
