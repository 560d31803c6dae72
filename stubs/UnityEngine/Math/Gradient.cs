// Stand-in for Unity's UnityEngine.Gradient: only the members this game calls.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct GradientColorKey
    {
        public Color color; public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        // Unity's new Gradient is white and opaque from 0 to 1.
        public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        /// <summary>
        /// Both key arrays are public fields, so changing one element alters this gradient
        /// directly; Unity's colorKeys and alphaKeys properties return copies and apply only when
        /// assigned.
        /// </summary>
        public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };


        public Color Evaluate(float time)
        {
            Color c = Color.white; float a = 1f;
            if (colorKeys.Length > 0)
            {
                int i = 0;
                while (i < colorKeys.Length && colorKeys[i].time < time) i++;
                if (i == 0) c = colorKeys[0].color;
                else if (i == colorKeys.Length) c = colorKeys[i - 1].color;
                else
                {
                    GradientColorKey k0 = colorKeys[i - 1], k1 = colorKeys[i];
                    c = Color.Lerp(k0.color, k1.color, (time - k0.time) / (k1.time - k0.time));
                }
            }
            if (alphaKeys.Length > 0)
            {
                int i = 0;
                while (i < alphaKeys.Length && alphaKeys[i].time < time) i++;
                if (i == 0) a = alphaKeys[0].alpha;
                else if (i == alphaKeys.Length) a = alphaKeys[i - 1].alpha;
                else
                {
                    GradientAlphaKey k0 = alphaKeys[i - 1], k1 = alphaKeys[i];
                    a = Mathf.Lerp(k0.alpha, k1.alpha, (time - k0.time) / (k1.time - k0.time));
                }
            }
            c.a = a;
            return c;
        }
    }
}
