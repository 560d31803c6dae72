/*
 * Holds the scene references for a row of hero windows and the per-window dice animation state.
 * MapHeroWindows resets that state and gives each window its own background material on Awake,
 * then destroys those materials on destroy.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class MapHeroWindow
{
	public Camera m_Camera;
	public Transform m_HeroAnchor;
	public Image m_Background;
	public GameObject m_InfoWindow;
	public RankStars m_Rank;
	public Text m_PowerText;
	public GameObject m_EmptyIcon;
	public Core.UI.ButtonBehaviour m_ClearButton;
	public ZoopAnimation m_LoadingSpinner;
	public GameObject m_PetContainer;
	public SpriteSwapper m_PetImage;
    public GameObject m_EventBanner;
    public Text m_EventText;

    /// <summary>
    /// Runtime animation state is not serialized, so it starts from defaults and
    /// ResetDiceEventAnimations sets it back to idle.
    /// </summary>
    [System.NonSerialized]
	public bool m_RollingDie;
	[System.NonSerialized]
	public float m_FlipTimer;
	[System.NonSerialized]
	public int m_FlipIndex;

    public void SetEventBanner(bool active, string text)
    {
        m_EventBanner.SetActive(active);
        m_EventText.gameObject.SetActive(active); 
        m_EventText.text = text;
    }
}

public class MapHeroWindows : MonoBehaviour
{
    public MapHeroWindow[] m_Windows = new MapHeroWindow[0];

    public GameObject m_FourthWindowLockIcon;
    public Text m_FourthWindowLockText;

	public void ResetDiceEventAnimations()
	{
		for( int i = 0; i < m_Windows.Length; ++i )
		{
			m_Windows[i].m_RollingDie = false;
			m_Windows[i].m_FlipTimer = 0.0f;
			m_Windows[i].m_FlipIndex = 0;
		}
	}

	private void Awake()
	{
		ResetDiceEventAnimations();

		/// instantiate unique materials for each of the backgrounds
		/// so we allow for separate animations on them
		for( int i = 0; i < m_Windows.Length; ++i )
		{
			if( m_Windows[i].m_Background != null )
				m_Windows[i].m_Background.material = Instantiate(m_Windows[i].m_Background.material);

			if( m_Windows[i].m_LoadingSpinner != null )
				m_Windows[i].m_LoadingSpinner.gameObject.SetActive(false);
		}
	}

	private void OnDestroy()
	{
		foreach( MapHeroWindow window in m_Windows )
		{
			// Destroys the material copies made in Awake; without this they would outlive the
			// component.
			if( window.m_Background != null )
				Destroy( window.m_Background.material );
		}
	}
}
