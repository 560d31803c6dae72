using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tints and fades every graphic under it: each graphic shows its base color times the tint, with
/// its alpha also times the fade alpha. Fades and cross fades run over time and can end in an action.
/// </summary>
public class UITintable : MonoBehaviour
{
    private readonly Dictionary<Graphic, Color> m_BaseColors = new Dictionary<Graphic, Color>();
    private Color m_Tint = Color.white;
    private float m_Alpha = 1f;

    private bool m_Fading;
    private float m_FadeTime;
    private float m_FadeDuration;
    private float m_FromAlpha, m_ToAlpha;
    private Color m_FromTint, m_ToTint;
    private Action m_OnFadeComplete;

    /// <summary>
    /// Sets a graphic's own color; under a UITintable that color stays tinted and faded.
    /// </summary>
    public static void SetBaseColor(Graphic graphic, Color color)
    {
        UITintable tintable = graphic.GetComponentInParent<UITintable>();
        if (tintable == null)
        {
            graphic.color = color;
            return;
        }
        tintable.Collect();
        tintable.m_BaseColors[graphic] = color;
        tintable.Apply();
    }

    public bool IsFading()
    {
        return m_Fading;
    }

    public void SetAlpha(float alpha)
    {
        m_Alpha = alpha;
        Apply();
    }

    public void SetTint(Color tint)
    {
        m_Tint = tint;
        Apply();
    }

    public void StartFadeIn(float duration, Action onComplete = null)
    {
        StartFade(1f, m_Tint, duration, onComplete);
    }

    public void StartFadeOut(float duration, Action onComplete = null)
    {
        StartFade(0f, m_Tint, duration, onComplete);
    }

    public void StartCrossFade(Color tint, float duration, Action onComplete = null)
    {
        StartFade(m_Alpha, tint, duration, onComplete);
    }

    private void StartFade(float alpha, Color tint, float duration, Action onComplete)
    {
        m_FromAlpha = m_Alpha;
        m_ToAlpha = alpha;
        m_FromTint = m_Tint;
        m_ToTint = tint;
        m_FadeTime = 0f;
        m_FadeDuration = duration;
        m_OnFadeComplete = onComplete;
        m_Fading = true;
        if (duration <= 0f)
        {
            Step(0f);
        }
    }

    private void Update()
    {
        if (m_Fading)
        {
            Step(Time.deltaTime);
        }
    }

    private void Step(float deltaTime)
    {
        m_FadeTime += deltaTime;
        float t = m_FadeDuration > 0f ? Mathf.Clamp01(m_FadeTime / m_FadeDuration) : 1f;
        m_Alpha = Mathf.Lerp(m_FromAlpha, m_ToAlpha, t);
        m_Tint = Color.Lerp(m_FromTint, m_ToTint, t);
        Apply();
        if (t >= 1f)
        {
            m_Fading = false;
            Action onComplete = m_OnFadeComplete;
            m_OnFadeComplete = null;
            if (onComplete != null)
            {
                onComplete();
            }
        }
    }

    /// <summary>
    /// Graphics met for the first time keep their current color as their base color.
    /// </summary>
    private void Collect()
    {
        foreach (Graphic graphic in GetComponentsInChildren<Graphic>(true))
        {
            if (!m_BaseColors.ContainsKey(graphic))
            {
                m_BaseColors.Add(graphic, graphic.color);
            }
        }
    }

    private void Apply()
    {
        Collect();
        foreach (KeyValuePair<Graphic, Color> entry in m_BaseColors)
        {
            if (entry.Key == null)
            {
                continue;
            }
            Color c = entry.Value * m_Tint;
            c.a = entry.Value.a * m_Tint.a * m_Alpha;
            entry.Key.color = c;
        }
    }
}
