using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The loading screens, kept across scenes on the loading-manager prefab. The big load covers the
/// screen during scene changes: it fades in, then calls back; its bar shows progress, moved by hand or
/// approached over time. The small load is an overlay over a menu while a request runs. The input
/// blocker swallows touches.
/// </summary>
public class LoadingManager : Singleton<LoadingManager>
{
    public float m_FadeTime = 0.5f;
    public GameObject m_BigLoadScreen;
    public GameObject m_SmallLoadScreen;
    public GameObject m_InputBlocker;
    public Image m_ProgressBar;
    public Text m_DownloadingText;

    public bool isFading { get; private set; }

    bool m_BigLoadShown;
    float m_BigLoadStartTime;
    float m_FadeLeft;
    Action m_OnFadeDone;
    Action m_OnBigLoadHidden;

    float m_Progress;
    float m_ApproachTarget;
    float m_ApproachRate;

    bool m_SmallLoadShown;
    float m_SmallLoadWait;
    Action m_OnSmallLoadShown;
    float m_SmallLoadTimeout = -1f;

    public float progress
    {
        get { return m_Progress; }
        set
        {
            m_Progress = Mathf.Clamp01(value);
            m_ApproachRate = 0f;
            m_ProgressBar.fillAmount = m_Progress;
        }
    }

    /// <summary>
    /// Shows the big load, fading in over fadeTime (the default when negative), then calls onShown;
    /// when it is already shown, onShown is called once it is (at once if not fading). onHidden is called when HideBigLoad has
    /// taken it away. A game state other than None is entered as the load starts.
    /// </summary>
    public void ShowBigLoad(Action onShown = null, float fadeTime = -1f, Action onHidden = null, GameState gameState = GameState.None, GameMode gameMode = GameMode.None)
    {
        if (gameState != GameState.None)
        {
            GameStateManager.SetGameState(gameState);
        }
        m_OnBigLoadHidden = onHidden;
        if (m_BigLoadShown)
        {
            if (isFading)
            {
                m_OnFadeDone += onShown;
            }
            else if (onShown != null)
            {
                onShown();
            }
            return;
        }
        Debug.Log("LoadingManager.ShowBigLoad " + gameMode);
        m_BigLoadShown = true;
        m_BigLoadStartTime = Time.realtimeSinceStartup;
        m_BigLoadScreen.SetActive(true);
        progress = 0f;
        StartFade(fadeTime, onShown);
    }

    /// <summary>
    /// Takes the big load away, fading out unless fade is false.
    /// </summary>
    public void HideBigLoad(bool fade = true)
    {
        if (!m_BigLoadShown)
        {
            return;
        }
        m_BigLoadShown = false;
        StartFade(fade ? -1f : 0f, delegate
        {
            m_BigLoadScreen.SetActive(false);
            Action onHidden = m_OnBigLoadHidden;
            m_OnBigLoadHidden = null;
            if (onHidden != null)
            {
                onHidden();
            }
        });
    }

    void StartFade(float fadeTime, Action onDone)
    {
        isFading = true;
        m_FadeLeft = fadeTime < 0f ? m_FadeTime : fadeTime;
        m_OnFadeDone = onDone;
    }

    /// <summary>
    /// Seconds since the big load was shown, for the load-time logs.
    /// </summary>
    public float GetBigLoadTime()
    {
        return Time.realtimeSinceStartup - m_BigLoadStartTime;
    }

    /// <summary>
    /// Moves the bar towards target so that it gets there in the given seconds.
    /// </summary>
    public void ApproachProgress(float target, float seconds)
    {
        float current = m_Progress;
        progress = current;
        m_ApproachTarget = Mathf.Clamp01(target);
        m_ApproachRate = seconds > 0f ? Mathf.Abs(m_ApproachTarget - current) / seconds : float.MaxValue;
    }

    /// <summary>
    /// Brings the bar up to at least this much; it never goes back.
    /// </summary>
    public void MarkPartialProgress(float partial)
    {
        if (partial > m_Progress)
        {
            progress = partial;
        }
    }

    /// <summary>
    /// Shows the small load; onShown is called after wait seconds. With a positive timeout the small
    /// load hides itself after that many seconds.
    /// </summary>
    public void ShowSmallLoad(float wait = 0f, Action onShown = null, float timeout = -1f)
    {
        m_SmallLoadShown = true;
        m_SmallLoadScreen.SetActive(true);
        m_SmallLoadWait = wait;
        m_OnSmallLoadShown = onShown;
        m_SmallLoadTimeout = timeout;
    }

    public void HideSmallLoad(Action onHidden = null)
    {
        m_SmallLoadShown = false;
        m_OnSmallLoadShown = null;
        m_SmallLoadScreen.SetActive(false);
        if (onHidden != null)
        {
            onHidden();
        }
    }

    public void EnableInputBlocker()
    {
        m_InputBlocker.SetActive(true);
    }

    public void DisableInputBlocker()
    {
        m_InputBlocker.SetActive(false);
    }

    public void SetDownloadingTextActive(bool active)
    {
        m_DownloadingText.gameObject.SetActive(active);
    }

    public void SetDownloadedBytesText(long downloaded, long total)
    {
        m_DownloadingText.gameObject.SetActive(true);
        m_DownloadingText.text = string.Format("{0:0.0} / {1:0.0} MB", downloaded / 1048576f, total / 1048576f);
    }

    void Update()
    {
        float dt = Time.unscaledDeltaTime;
        if (isFading)
        {
            m_FadeLeft -= dt;
            if (m_FadeLeft <= 0f)
            {
                isFading = false;
                Action onDone = m_OnFadeDone;
                m_OnFadeDone = null;
                if (onDone != null)
                {
                    onDone();
                }
            }
        }
        if (m_ApproachRate > 0f)
        {
            m_Progress = Mathf.MoveTowards(m_Progress, m_ApproachTarget, m_ApproachRate * dt);
            m_ProgressBar.fillAmount = m_Progress;
            if (Mathf.Approximately(m_Progress, m_ApproachTarget))
            {
                m_ApproachRate = 0f;
            }
        }
        if (m_SmallLoadShown)
        {
            m_SmallLoadWait -= dt;
            if (m_SmallLoadWait <= 0f && m_OnSmallLoadShown != null)
            {
                Action onShown = m_OnSmallLoadShown;
                m_OnSmallLoadShown = null;
                onShown();
            }
            if (m_SmallLoadTimeout > 0f)
            {
                m_SmallLoadTimeout -= dt;
                if (m_SmallLoadTimeout <= 0f)
                {
                    HideSmallLoad();
                }
            }
        }
    }
}
