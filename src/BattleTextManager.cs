using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Creates the text that scrolls up or is a text overlay.
/// </summary>
public class BattleTextManager : MonoBehaviour 
{
	/**************************** Data Members ****************************/
	//---------------- Serialized ----------------//
	[SerializeField]
	private GameObject m_SampleObject;

	/// <summary>
	/// Controls how close two text are that are queued. Text with the same type will be staggered together, using this variable.
	/// </summary>
	[SerializeField]
	private float m_BattleTextStaggering = 0.25f;

	/// <summary>
	/// How much each increment will offset a text instance's transform position.
	/// </summary>
	[SerializeField]
	private float m_BattleTextYOffsetIncrements = -5f;

	/// <summary>
	/// The animation information used by battle texts.
	/// </summary>
	[SerializeField]
	private AnimationData[] m_AnimationData = new AnimationData[] { new AnimationData () };

	/// <summary>
	/// The data defining how each text type looks.
	/// </summary>
	[SerializeField]
	private BattleTextData[] m_BattleTextData = new BattleTextData[] { new BattleTextData () };

	//---------------- without attributes ----------------//
	/// <summary>
	/// Maps all animation data based on text type.
	/// </summary>
	private Dictionary<string, AnimationData> m_AnimationDataDictionary = new Dictionary<string, AnimationData> ();

	/// <summary>
	/// Maps all battle text data based on text type.
	/// </summary>
	private Dictionary<string, BattleTextData> m_BattleTextDataDictionary = new Dictionary<string, BattleTextData> ();

	/// <summary>
	/// Holds battle texts waiting to be started, staggered per queue.
	/// </summary>
	private List<BattleTextQueue> m_ShortTermQueues = new List<BattleTextQueue> ();

	/// <summary>
	/// Holds battle texts until their queue is triggered.
	/// </summary>
	private List<BattleTextQueue> m_LongTermQueues = new List<BattleTextQueue> ();

	/// <summary>
	/// Holds the battle texts being updated
	/// </summary>
	private List<BattleText> m_ActiveText = new List<BattleText> ();

	private static BattleTextManager s_Singleton = null;

	/**************************** Properties ****************************/
	public static List<string> GetTextTypes()
	{
		if (s_Singleton == null)
		{
			return new List<string> ();
		}

		// A copy is returned, so callers cannot change the registered keys.
		return new List<string>(s_Singleton.m_BattleTextDataDictionary.Keys);
	}

	/**************************** Methods ****************************/
	#region Static Public Methods
	/// <summary>
	/// Starts Text within the combat area.
	/// </summary>
	public static void StartWorldText(Vector3 position, string textType, string text, int queueID, int offsetIncrementCount, string icon = null, float iconScale = 1f)
	{
		if (s_Singleton == null)
		{
			return;
		}

		BattleText battleText = s_Singleton.InstantiateBattleText (textType, text, queueID, icon, iconScale);
		if (battleText == null)
		{
			return;
		}

		offsetIncrementCount = Mathf.Max (offsetIncrementCount, 0);
		// Each increment stacks texts further apart. With -5 and a count of 3, the text sits 15
		// units lower. Negative counts are clamped to 0.
		battleText.SetupWorldScrolling (position, 0f, s_Singleton.m_BattleTextYOffsetIncrements * offsetIncrementCount);
		s_Singleton.StartBattleText (battleText, queueID);
	}

	/// <summary>
	/// Starts Text within the combat area.
	/// </summary>
	public static void StartWorldText(Vector3 position, string textType, string text, int offsetIncrementCount, string icon = null, float iconScale = 1f)
	{
		if (s_Singleton == null)
		{
			return;
		}

		// Queue id -1 marks unqueued text. It starts at once, skipping the stagger, and goes
		// straight to the active list.
		BattleText battleText = s_Singleton.InstantiateBattleText (textType, text, -1, icon, iconScale);
		if (battleText == null)
		{
			return;
		}

		offsetIncrementCount = Mathf.Max(offsetIncrementCount, 0);
		battleText.SetupWorldScrolling (position, 0f, s_Singleton.m_BattleTextYOffsetIncrements * offsetIncrementCount);
		battleText.StartText ();

		s_Singleton.m_ActiveText.Add(battleText);
	}

	/// <summary>
	/// Queues text within the combat area.
	/// </summary>
	public static void QueueWorldText(Vector3 position, string textType, string text, int queueID, int offsetIncrementCount, string icon = null, float iconScale = 1f)
	{
		if (s_Singleton == null)
		{
			return;
		}

		BattleText battleText = s_Singleton.InstantiateBattleText (textType, text, queueID, icon, iconScale);
		if (battleText == null)
		{
			return;
		}

		offsetIncrementCount = Mathf.Max (offsetIncrementCount, 0);
		battleText.SetupWorldScrolling (position, 0f, s_Singleton.m_BattleTextYOffsetIncrements * offsetIncrementCount);
		s_Singleton.QueueBattleText (battleText, queueID);
	}

	/// <summary>
	/// Triggers the queue.
	/// </summary>
	/// <param name="queueID">Queue ID.</param>
	public static void TriggerQueue( int queueID )
	{
		if (s_Singleton == null)
		{
			return;
		}

		s_Singleton.StartQueuedBattleText (queueID);
	}

	/// <summary>
	/// Starts text on the screen area.
	/// </summary>
	public static void StartScreenText(Vector2 position, string textType, string text, int queueID)
	{
		if (s_Singleton == null)
		{
			return;
		}

		BattleText battleText = s_Singleton.InstantiateBattleText (textType, text, queueID);
		if (battleText == null)
		{
			return;
		}

		battleText.SetupScreenScrolling (position);
		s_Singleton.StartBattleText (battleText, queueID);

		Singleton<AudioManager>.Instance.PlaySoundAndForget( "ui_text_overlay", false ); 
	}

	public static bool IsTextQueued(int queueID)
	{
		if (s_Singleton == null)
		{
			return false;
		}

		return s_Singleton.m_ShortTermQueues.Concat (s_Singleton.m_LongTermQueues).Any (queue => queue.GetId () == queueID && queue.m_QueuedText.Count > 0);
	}

	/// <summary>
	/// Queues the text on the screen area.
	/// </summary>
	public static void QueueScreenText(Vector2 position, string textType, string text, int queueID)
	{
		if (s_Singleton == null)
		{
			return;
		}

		BattleText battleText = s_Singleton.InstantiateBattleText (textType, text, queueID);
		if (battleText == null)
		{
			return;
		}

		battleText.SetupScreenScrolling (position);
		s_Singleton.QueueBattleText (battleText, queueID);
	}

	/// <summary>
	/// Clears out all battle text (Use sparingly).
	/// </summary>
	public static void ClearAllText()
	{
		if (s_Singleton == null)
		{
			return;
		}

		s_Singleton.m_ShortTermQueues.Clear ();
		s_Singleton.m_LongTermQueues.Clear ();

		foreach (BattleText battleText in s_Singleton.m_ActiveText)
		{
			battleText.CleanUp ();
		}

		s_Singleton.m_ActiveText.Clear ();
	}
	#endregion // Static Public Methods

	#region Private Methods
	/// <summary>
	/// Pushes the text onto the queue with the given id, or creates a new one.
	/// </summary>
	private void StartBattleText(BattleText battleText, int queueID)
	{
		int shortTermQueueIndex = FindQueueIndex (queueID, m_ShortTermQueues);
		if (shortTermQueueIndex < 0)
		{
			shortTermQueueIndex = m_ShortTermQueues.Count;
			// A queue entry is created lazily on first use of an id and kept for later texts with
			// the same id.
			m_ShortTermQueues.Add (new BattleTextQueue(queueID));
		}

		m_ShortTermQueues [shortTermQueueIndex].m_QueuedText.Add (battleText);
		// Any texts held in the long-term queue with the same id are moved in behind this one, so
		// starting a text also releases texts queued earlier.
		StartQueuedBattleText (queueID, shortTermQueueIndex);
	}

	/// <summary>
	/// Saves the battle text in a queue until it's time to display.
	/// </summary>
	private void QueueBattleText(BattleText battleText, int queueID)
	{
		int longTermQueueIndex = FindQueueIndex (queueID, m_LongTermQueues);
		if (longTermQueueIndex < 0)
		{
			longTermQueueIndex = m_LongTermQueues.Count;
			m_LongTermQueues.Add (new BattleTextQueue(queueID));
		}

		m_LongTermQueues[longTermQueueIndex].m_QueuedText.Add( battleText );
	}

	private void StartQueuedBattleText( int queueID )
	{
		StartQueuedBattleText ( queueID, FindQueueIndex( queueID, m_ShortTermQueues ) );
	}

	private void StartQueuedBattleText(int queueID, int shortTermQueueIndex)
	{
		// Triggering a queue that was never used creates empty entries in both lists. Queue
		// entries persist after they empty out, so IsTextQueued looks at the texts they hold.
		if (shortTermQueueIndex < 0)
		{
			shortTermQueueIndex = m_ShortTermQueues.Count;
			m_ShortTermQueues.Add (new BattleTextQueue(queueID));
		}

		int longTermQueueIndex = FindQueueIndex (queueID, m_LongTermQueues);
		if (longTermQueueIndex < 0)
		{
			longTermQueueIndex = m_LongTermQueues.Count;
			m_LongTermQueues.Add (new BattleTextQueue(queueID));
		}

		foreach (BattleText battleText in m_LongTermQueues[longTermQueueIndex].m_QueuedText)
		{
            m_ShortTermQueues [shortTermQueueIndex].m_QueuedText.Add (battleText);
		}
		// Clearing after the copy keeps a second trigger from starting the same texts twice.
		m_LongTermQueues [longTermQueueIndex].m_QueuedText.Clear ();
	}

	/// <summary>
	/// Makes a text instance using the information of another text type.
	/// </summary>
	/// <returns>The battle text.</returns>
	private BattleText InstantiateBattleText( string textType, string text, int queueID, string icon = null, float iconScale = 1f, bool ignoresStagger = false )
	{
		// A type must exist in both dictionaries. Otherwise an error is logged, null is returned,
		// and the public callers quietly do nothing.
		if (!m_BattleTextDataDictionary.ContainsKey (textType) || !m_AnimationDataDictionary.ContainsKey(textType) )
		{
			Debug.LogError (this.GetType().Name+ ".InstantiateBattleText: Text type " + textType + " does not exist.");
			return null;
		}

		return new BattleText( m_SampleObject, m_BattleTextDataDictionary[textType], m_AnimationDataDictionary[textType], text, queueID, icon, iconScale, ignoresStagger );
	}

	/// <summary>
	/// Finds the index of a specific queue id within a queue list, or -1.
	/// </summary>
	/// <returns>The queue index.</returns>
	private int FindQueueIndex( int queueID, List<BattleTextQueue> queues )
	{
		for (int i = 0; i < queues.Count; i++)
		{
			if (queueID == queues [i].GetId ())
			{
				return i;
			}
		}

		return -1;
	}
	#endregion //Private Methods

	#region MonoBehaviours
	private void Awake()
	{
		// Only the first instance becomes the static target. Later instances still build their own
		// dictionaries, but the static calls ignore them.
		if( s_Singleton == null )
		{
			s_Singleton = this;
		}

		foreach (BattleTextData battleTextData in m_BattleTextData)
		{
			// Dictionary.Add throws on a repeated m_TextType. m_AnimationIndex must be a valid
			// index into m_AnimationData, or the lookup on the next line throws.
			m_BattleTextDataDictionary.Add(battleTextData.m_TextType, battleTextData);
			m_AnimationDataDictionary.Add(battleTextData.m_TextType, m_AnimationData[battleTextData.m_AnimationIndex]);
		}
	}

    private void OnDestroy()
	{
        m_BattleTextDataDictionary.Clear();
        m_AnimationDataDictionary.Clear();
		Destroy (m_SampleObject);
		m_SampleObject = null;
	}

	private void Update()
	{
		//Each queue instance has multiple queues that it is holding. The queue instance determines what 
		//"bucket" of time we are looking at, and everything in the queue will pop up after that time.
		for (int i = 0; i < m_ShortTermQueues.Count; i++)
		{
			if (m_ShortTermQueues [i].m_QueuedText.Count > 0)
			{
				// A queued text starts when its queue has started nothing yet, when the last
				// started text is older than m_BattleTextStaggering, or when it has finished. With
				// 0.25, texts in one queue begin at least 0.25s apart.
				bool shouldStartText = 
					m_ShortTermQueues[i].m_LastActivatedText == null ||
					m_ShortTermQueues[i].m_LastActivatedText.GetTimer() > m_BattleTextStaggering ||
					m_ShortTermQueues[i].m_LastActivatedText.IsDone ();
				
				if (shouldStartText)
				{
					m_ShortTermQueues [i].m_LastActivatedText = m_ShortTermQueues [i].m_QueuedText [0];
					m_ShortTermQueues [i].m_LastActivatedText.StartText ();

					m_ActiveText.Add (m_ShortTermQueues [i].m_LastActivatedText);

					// Only the front text of each queue can start in a frame, so a burst of texts
					// in one queue drains one per frame at most.
					m_ShortTermQueues [i].m_QueuedText.RemoveAt (0);
				}
			}
		}

		//Check each instance of active battle text and call update on them, if they are done, clean up and 
		//make sure they aren't trying to be used again.
		for (int i = 0; i < m_ActiveText.Count; i++)
		{
			if (m_ActiveText [i].IsDone())
			{
				// CleanUp must run before RemoveAt, because the list holds the only reference to
				// the instance.
				m_ActiveText [i].CleanUp ();
				m_ActiveText.RemoveAt (i);
				// Step back so the element that slid into slot i is not skipped.
				i--;
			}
			else
			{
				// Unscaled time keeps texts animating and expiring while Time.timeScale is zero.
				m_ActiveText [i].Update (Time.unscaledDeltaTime);
			}
		}
	}
	#endregion
	/**************************** Embedded Classes ****************************/
	#region Embedded Classes
	[Serializable]
	public class AnimationData
	{
		public float m_WigglePeriod;

		/// <summary>
		/// The length of time one battle text will last on the screen.
		/// </summary>
		public float m_Duration = 1f;

		/// <summary>
		/// The resting position relative to the object spawning battle text.
		/// </summary>
		public float m_VerticalOffset = 1f;

		public AnimationCurve m_PositionCurve = new AnimationCurve(
			new Keyframe( 0f, 0f ),
			new Keyframe( 1f, 1f ));

		public AnimationCurve m_ScaleCurve = new AnimationCurve(
			new Keyframe( 0f, 1f ),
			new Keyframe( 1f, 1f ));

		public AnimationCurve m_AlphaCurve = new AnimationCurve(
			new Keyframe( 0f, 0f ),
			new Keyframe( 0.1f, 1f ),
			new Keyframe( 0.9f, 1f ),
			new Keyframe( 1f, 0f ));

		public AnimationCurve m_WiggleCurve = new AnimationCurve(
			new Keyframe( 0f, 0f ),
			new Keyframe( 1f, 0f ));
	}

	[Serializable]
	public class BattleTextData
	{
		/// <summary>
		/// Displays the gradient top and bottom colors when true, text color when false.
		/// </summary>
		public bool m_ColorGradient;

		/// <summary>
		/// Which animation data this battle text data is tied to.
		/// </summary>
		public int m_AnimationIndex;

		/// <summary>
		/// The lookup type for this battle text.
		/// </summary>
		public string m_TextType = "default";

		/// <summary>
		/// The color of the text (default to white).
		/// </summary>
		public Color m_TextColor = Color.white;

		/// <summary>
		/// The top color of the gradient.
		/// </summary>
		public Color m_GradientTopColor = Color.white;
		
		/// <summary>
		/// The bottom color of the gradient.
		/// </summary>
		public Color m_GradientBottomColor = Color.black;
		
		/// <summary>
		/// The outline color of the text.
		/// </summary>
		public Color m_OutlineColor = Color.black;

		/// <summary>
		/// How much to inflate the default text size
		/// </summary>
		public float m_FontScale = 1f;
	}

	private class BattleText
	{
		//---------------------- Data Members ----------------------//
		private RectTransform m_RectTransform;
		private Text m_Text;
		private SpriteSwapper m_Icon;

		private BattleTextData m_BattleTextData;
		private AnimationData m_AnimationData;

		private bool m_ScreenSpaceScrolling;
		private Vector3 m_OriginPosition = Vector3.zero;
		private Vector3 m_FinalPosition = Vector3.zero;
		private Vector3 m_ScreenOffset = Vector2.zero;
		private float m_Timer;
		/// <summary>
		/// Starting at infinity forces a new swing target on the first frame that wiggles.
		/// </summary>
		private float m_WiggleTimer = Mathf.Infinity;
		private float m_PreviousWiggle;
		private float m_CurrentWiggle;

		private bool m_IgnoresStagger;

		//---------------------- Methods ----------------------//
		public BattleText( GameObject sample, BattleTextData textData, AnimationData animationData, string text, int queueID, string icon = null, float iconScale = 1f, bool ignoresStagger = false )
		{
			// Each text is a clone of the sample under the same parent. Passing false keeps the
			// sample's local layout rather than its world pose.
			GameObject rootObject = GameObject.Instantiate (sample);
			rootObject.name = text + " " + queueID;

			rootObject.transform.SetParent (sample.transform.parent, false);

			m_RectTransform = rootObject.GetComponent<RectTransform>();
			m_Text = rootObject.GetComponentInChildren<Text> ();
			m_Icon = rootObject.GetComponentInChildren<SpriteSwapper> ();

			m_BattleTextData = textData;
			m_AnimationData = animationData;

			// The scaled size is truncated to an int, so 24 * 1.3 gives 31. It is applied once, to
			// the clone only.
			m_Text.fontSize = (int)(m_Text.fontSize * m_BattleTextData.m_FontScale);
			m_Text.text = text;

			m_IgnoresStagger = ignoresStagger;

			// A null icon hides the icon object. A non-null name is shown at iconScale.
			if (icon != null)
			{
				m_Icon.gameObject.SetActive (true);
				m_Icon.SetSprite (icon, false);
				m_Icon.transform.localScale = Vector3.one * iconScale;
			}
			else
			{
				m_Icon.gameObject.SetActive (false);
			}
		}

		public bool IgnoresStagger()
		{
			return m_IgnoresStagger;
		}

		public void SetupScreenScrolling(Vector2 originPosition)
		{
			m_ScreenSpaceScrolling = true;
			Canvas canvas = m_RectTransform.GetComponentInParent<Canvas> ();
			Vector2 canvasSize = canvas.pixelRect.size / canvas.scaleFactor;

			// The position is a normalized screen point re-centred on the canvas middle. On a
			// 1920x1080 canvas, (0.5,0.5) maps to (0,0) and (1,1) maps to (960,540).
			m_OriginPosition = Core.Util.Vector2Mul( originPosition - (Vector2.one * 0.5f), canvasSize );
			m_FinalPosition = m_OriginPosition;
			// In screen mode, m_VerticalOffset is a fraction of canvas height: 1 unit is 5%, so 54
			// units on a 1080-tall canvas.
			m_FinalPosition.y += m_AnimationData.m_VerticalOffset * canvasSize.y * 0.05f;
		}

		public void SetupWorldScrolling(Vector3 originPosition, float xOffset, float yOffset)
		{
			m_ScreenSpaceScrolling = false;
			m_OriginPosition = originPosition;
			m_FinalPosition = m_OriginPosition;
			// In world mode, m_VerticalOffset is in world units and is projected each frame.
			m_FinalPosition.y += m_AnimationData.m_VerticalOffset;
			// This offset is added after projection, so it is in canvas units, not world units.
			m_ScreenOffset = new Vector3 (xOffset, yOffset, 0f);
		}

		public void StartText()
		{
			m_RectTransform.gameObject.SetActive (true);
			m_Text.color = m_BattleTextData.m_TextColor;
			m_Text.GetComponentInChildren<Outline> ().effectColor = m_BattleTextData.m_OutlineColor;

			// Posing the text at time zero now avoids a frame drawn at the sample's own position,
			// scale and alpha.
			Update (0);
		}

		public void CleanUp()
		{
			GameObject.Destroy (m_RectTransform.gameObject);
		}

		private void OnDestroy()
		{
			BattleTextManager.s_Singleton = null;
		}

		public void Update( float deltaTime )
		{
			if ( IsDone() || m_RectTransform == null)
			{
				return;
			}

			m_Timer += deltaTime;
			// Normalized progress from 0 to 1 drives every curve. It stays at 1 once the duration
			// has passed.
			float alpha = Mathf.Clamp01 (m_Timer / m_AnimationData.m_Duration);
			if (m_ScreenSpaceScrolling)
			{
				m_RectTransform.anchoredPosition = Vector3.Lerp (m_OriginPosition, m_FinalPosition, m_AnimationData.m_PositionCurve.Evaluate (alpha));
			}
			else
			{
				// The world position is re-projected every frame, so the text stays on its world
				// point as the camera moves.
				Canvas canvas = Core.Util.GetComponentInHighestParent<Canvas>( m_RectTransform );

				Vector3 originScreenPos = Core.Util.ProjectOntoCanvas( m_OriginPosition, canvas ) + m_ScreenOffset;
				Vector3 finalScreenPos = Core.Util.ProjectOntoCanvas( m_FinalPosition, canvas ) + m_ScreenOffset;
				m_RectTransform.position = Vector3.Lerp(originScreenPos, finalScreenPos, m_AnimationData.m_PositionCurve.Evaluate (alpha));
			}

			m_RectTransform.localScale = Vector3.one * m_AnimationData.m_ScaleCurve.Evaluate (alpha);
			float alphaValue = m_AnimationData.m_AlphaCurve.Evaluate (alpha);
			// Only the icon's alpha is animated. Its RGB comes from whatever the sprite image
			// already has.
			m_Icon.myImg.color = Core.Util.NewColor (m_Icon.myImg.color, alphaValue);
			// Alpha is rebuilt from the configured colour each frame rather than from the current
			// colour, so fades do not compound.
			m_Text.color = Core.Util.NewColor( m_BattleTextData.m_TextColor, alphaValue );

			// The wiggle curve sets both the swing size and its speed. With WigglePeriod 0.2 and a
			// curve value of 0.5, the text swings toward ±90° every 0.1s, flipping direction each
			// time.
			float wigglePercent = Mathf.Clamp01( m_AnimationData.m_WiggleCurve.Evaluate (alpha));
			if (wigglePercent > Core.Util.EPSILON)
			{
				float wigglePeriod = Mathf.Max (Core.Util.EPSILON, m_AnimationData.m_WigglePeriod);
				wigglePeriod = Mathf.Max (Core.Util.EPSILON, m_AnimationData.m_WigglePeriod * wigglePercent);
				if (m_WiggleTimer > wigglePeriod)
				{
					m_WiggleTimer = 0f;
					m_PreviousWiggle = m_CurrentWiggle;
					m_CurrentWiggle = UnityEngine.Random.Range (wigglePercent * 45f, wigglePercent * 180f);
					m_CurrentWiggle = wigglePercent * 180f;
					// Mathf.Sign(0) is 1, so the first swing goes in the negative direction.
					m_CurrentWiggle *= -Mathf.Sign (m_PreviousWiggle);
				}

				m_WiggleTimer += deltaTime;
				float wiggle = Mathf.Lerp (m_PreviousWiggle, m_CurrentWiggle, Mathf.Clamp01 (m_WiggleTimer / wigglePeriod));
				m_RectTransform.localRotation = Quaternion.Euler (Vector3.forward * wiggle);
			}
			else
			{
				// When the wiggle curve is near zero, rotation snaps back upright.
				m_RectTransform.localRotation = Quaternion.identity;
			}
		}

		public float GetTimer()
		{
			return m_Timer;
		}

		public bool IsDone()
		{
			// The check is strict, so a text stays active for one update after its timer equals
			// the duration.
			return m_Timer > m_AnimationData.m_Duration;
		}
	}

	private class BattleTextQueue
	{
		private int m_QueueId;
		public BattleText m_LastActivatedText;
		public List<BattleText> m_QueuedText = new List<BattleText>();

		public BattleTextQueue( int id )
		{
			m_QueueId = id;
		}

		public int GetId()
		{
			return m_QueueId;
		}
	}
	#endregion //Embedded Classes
}
