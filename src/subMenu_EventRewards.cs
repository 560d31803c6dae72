/*
 * Shows the reward tiers of a leaderboard event for either the guild or the personal ranking,
 * along with a preview of the top reward. Callers store the ranks and the ranking type first, then
 * call Setup, which runs ShowEventRewards. That method fills the scroll list, marks the row that
 * matches the stored rank, and moves the right hero anchor next to the rewards box. It then shows
 * the best-ranked reward as a character model, loaded asynchronously, or as a pet prefab. The
 * switch button flips the ranking type and rebuilds the view, and disabling the menu clears the
 * list and destroys the loaded models.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;

public class subMenu_EventRewards : GameMenu, IGameMenu
{
	[SerializeField]
	private RarityBanner m_RarityBanner;
	[SerializeField]
	[FormerlySerializedAs("listRewards")]
	private ScrollBox 	m_ListRewards;
	
	[SerializeField]
	[FormerlySerializedAs("txtTournyName")]
	private Text 	m_TextTourneyName;
	
	[SerializeField]
	[FormerlySerializedAs("txtTrophyRange")]
	private Text 	m_TextTrophyRange;

	[SerializeField]
	[FormerlySerializedAs("buttArrowUp")]
	private Button 	m_ButtonArrowUp;

	[SerializeField]
	[FormerlySerializedAs("buttArrowDown")]
	private Button 	m_ButtonArrowDown;
	
	[SerializeField]
	private SpriteSwapper m_LeagueHeader;

	[SerializeField]
	[FormerlySerializedAs("characterName")]
	private Text 	m_CharacterName;
	
	[SerializeField]
	private Text 	m_CharacterRarity;

	[SerializeField]
	[FormerlySerializedAs( "star1" )]
	private GameObject 	m_Star1;

	[SerializeField]
	[FormerlySerializedAs( "star2" )]
	private GameObject 	m_Star2;

	[SerializeField]
	[FormerlySerializedAs( "star3" )]
	private GameObject 	m_Star3;

	[SerializeField]
	[FormerlySerializedAs( "star4" )]
	private GameObject 	m_Star4;

	[SerializeField]
	[FormerlySerializedAs( "star5" )]
	private GameObject 	m_Star5;
	
	[SerializeField]
	private SpriteSwapper m_RarityGem;
		
	[SerializeField]
	private RectTransform m_RewardsBox;

	[SerializeField]
	private GameObject m_PetInfoContainer;

	[SerializeField]
	private SpriteSwapper m_PetImage;

	[SerializeField]
	private Transform m_PetAnimationParent;

	[SerializeField]
	private Animator m_PetAnimator;
	private bool m_Loading;
	private int m_GuildRank;
	private int m_PersonalRank;
	/// <summary>
	/// Class ID of the most recently requested model; the async load callback compares against it
	/// to discard models from superseded requests.
	/// </summary>
	private int m_DisplayedClassID;
	private int	m_DisplayedTier;
	private TournamentType m_DisplayedType;
	private List<GameObject> m_Stars;
	private ISchedulable m_EventData;
	
	protected override void OnDisable()
	{
		m_ListRewards.Clear ();
		//we have two LTRotations, so we better handle both
		foreach( Transform trans in VillageManager.Instance.m_HeroModelAnchor )
			Destroy (trans.gameObject);
		foreach( Transform trans in VillageManager.Instance.m_HeroModelAnchorRight )
			Destroy (trans.gameObject);

		base.OnDisable();
	}

	/// <summary>
	/// Reads m_DisplayedType, m_GuildRank and m_PersonalRank, so SetRewardType and SetCurrentRanks
	/// must be called before this to show the intended ranking.
	/// </summary>
	public void  Setup(ISchedulable eventData)
	{	
		gameObject.SetActive( true );
		m_EventData = eventData;
		ShowEventRewards();
	}

	private void ShowEventRewards()
	{
		gameObject.SetActive(true);
		// Rebuilt on every call, in star order, so index i maps to the (i+1)-th star in the rarity
		// loop below.
		m_Stars = new List<GameObject>() {m_Star1, m_Star2, m_Star3, m_Star4, m_Star5};
		m_ListRewards.Clear();
		// A direct cast: a null ISchedulable gives null here, and the null checks below then skip
		// list and preview building.
		LeaderboardEvent eventData = (LeaderboardEvent)m_EventData;
		if (eventData != null)
		{
			// Either flag set to 1 hides both arrows, because switching needs both rankings
			// available.
			if (eventData.hideGuild == 1 || eventData.hidePersonal == 1)
			{
				m_ButtonArrowDown.gameObject.SetActive(false);
				m_ButtonArrowUp.gameObject.SetActive(false);
			}
			else
			{
				m_ButtonArrowDown.gameObject.SetActive(true);
				m_ButtonArrowUp.gameObject.SetActive(true);
			}
		}
		else
		{
			m_ButtonArrowDown.interactable = true;
			m_ButtonArrowUp.interactable = true;
		}

		if (m_DisplayedType == TournamentType.guild)
		{
			LocUtil.LocalizeAndAssignText(m_TextTourneyName, I2.Loc.Localize.TermModification.ToUpper, "TXT_SCRIPTS_Rewards_GuildRewards");
			LocUtil.LocalizeAndAssignText(m_TextTrophyRange, "TXT_SCRIPTS_Rewards_GuildRank", new System.Object[] { m_GuildRank.ToString() });
		}
		else if (m_DisplayedType == TournamentType.personal)
		{
			LocUtil.LocalizeAndAssignText(m_TextTourneyName, I2.Loc.Localize.TermModification.ToUpper, "TXT_SCRIPTS_Rewards_PersonalRewards");
			LocUtil.LocalizeAndAssignText(m_TextTrophyRange, "TXT_SCRIPTS_Rewards_YourRank", new System.Object[] { m_PersonalRank.ToString() });
		}

		bool odd = false;

		if (eventData != null)
		{
			foreach (GSLeaderboardEventReward reward in eventData.rewards)
			{
				// Matches the reward's type string against the enum member's name, so reward types
				// must be spelled exactly like the TournamentType members.
				if (reward.type == m_DisplayedType.ToString())
				{
					bool current = false;
					if (m_DisplayedType == TournamentType.guild)
					{
						// Both bounds are inclusive: guild rank 5 with startRank 4 and endRank 10
						// marks this row as current.
						current = (m_GuildRank >= reward.startRank && m_GuildRank <= reward.endRank);
					}
					else
					{
						current = (m_PersonalRank >= reward.startRank && m_PersonalRank <= reward.endRank);
					}
					m_ListRewards.AddItem(listItem_EventRewards.Instantiate(reward.startRank, reward.endRank, reward, current, odd).gameObject.GetComponent<RectTransform>());
					// Toggles only for rows that were added, so visible rows alternate regardless
					// of how many rewards of the other type are skipped.
					odd = !odd;
				}
			}
		}

		//2 LTRotation pieces, need extra code to support this case
		Vector3 pos = VillageManager.Instance.m_HeroModelAnchorRight.transform.position;

		// Parenting under the rewards box with worldPositionStays false puts the anchor at the
		// box's layout position. Re-parenting back with true keeps that world position, and the
		// original y and z are then restored, so only x follows the box.
		VillageManager.Instance.m_HeroModelAnchorRight.transform.SetParent( m_RewardsBox.transform, false );
		VillageManager.Instance.m_HeroModelAnchorRight.transform.SetParent( VillageManager.Instance.m_HeroModelAnchor.parent.transform, true );
		VillageManager.Instance.m_HeroModelAnchorRight.localScale = Vector3.one;

		pos.x = VillageManager.Instance.m_HeroModelAnchorRight.transform.position.x;
		VillageManager.Instance.m_HeroModelAnchorRight.transform.position = pos;
		
		if (eventData != null)
		{
			List<GSLeaderboardEventReward> reward = eventData.rewards.FindAll( x => x.type == m_DisplayedType.ToString() );
			// Picks the reward with the smallest startRank, the top band. On equal startRank the
			// later entry wins because the comparison is strict. It throws on an empty list, so at
			// least one reward of the displayed type must exist.
			GSLeaderboardEventReward primaryReward = reward.Aggregate((x, y) => x.startRank < y.startRank ? x : y);

			m_PetInfoContainer.SetActive(false);
				
			// Walks the reward's flattened item contents. The first character item ends the loop
			// via the break below, while pet items do not, so a later pet would overwrite an
			// earlier one.
			foreach( var item in DB.CraftingDB.FlattenItemQC( primaryReward.itemID ) )
			{
				GSItem gsItem = item.item;
				
				if( gsItem.category == (int)ItemCategory.character )
				{
					// The class ID comes from val1 of the item's first attribute.
					int classID = DB.ItemDB.GetItemAttributes( gsItem.ID )[0].val1;
					GSCharacter character = GSCharacter.ByClassID( classID );
					if( character != null )
					{
						Vector3 herolocation = new Vector3(0f, 0.8f, 0f );
						float scale = 0.8f;
						m_CharacterName.text = character.localizedDisplayName.ToUpper() + " " + character.localizedName.ToUpper();
						m_CharacterRarity.text = character.rarityName.ToUpper();
						m_CharacterRarity.color = ColorConstants.RarityColor( character.rarity );
						// Rarity 3 gives sprite name "Gem_Big_03".
						m_RarityGem.SetSprite("Gem_Big_0" + character.rarity);


						if (m_RarityBanner != null)
						{
							m_RarityBanner.Initialize(character);

						}
						// Shows as many stars as the rarity value: rarity 3 activates stars 0 to 2
						// and hides 3 and 4.
						for( int i = 0; i < m_Stars.Count; i++ )
							m_Stars[i].SetActive (i < character.rarity);

						foreach( Transform trans in VillageManager.Instance.m_HeroModelAnchor )
							Destroy (trans.gameObject);
						foreach( Transform trans in VillageManager.Instance.m_HeroModelAnchorRight )
							Destroy (trans.gameObject);

						// Set before the async load starts, so if another call changes it first,
						// the callback below destroys the older model.
						m_DisplayedClassID = classID;

						MenuModelLoader.Load3DModel(
							classID,
							VillageManager.Instance.m_HeroModelAnchorRight.transform,
							herolocation,
							Quaternion.Euler( 0, -30, 0 ),
							scale,
							GetComponentInParent<Canvas>().worldCamera,
							gameObject,
							modelObj => {
								// The gameObject check uses Unity's destroyed-object comparison,
								// so nothing is touched if the menu was destroyed during loading.
								if( modelObj != null && gameObject != null )
								{
									modelObj.name = "PVPTourny hero";
									if( classID != m_DisplayedClassID )
										Destroy( modelObj );
									else
									{
										MenuModelLoader.ClampHeight(modelObj, scale);
									}
								}
							},
							true );
					}
					break;
				}
				else if( gsItem.category == (int)ItemCategory.pet )
				{
					foreach( Transform trans in VillageManager.Instance.m_HeroModelAnchor )
						Destroy (trans.gameObject);
					foreach( Transform trans in VillageManager.Instance.m_HeroModelAnchorRight )
						Destroy (trans.gameObject);

					GSPet pet = GSPet.ByItemID( gsItem.ID );
					if( pet != null )
					{
						m_PetInfoContainer.SetActive( true );

						m_CharacterName.text = pet.localizedName.ToUpper();
						m_CharacterRarity.text = pet.localizedRarity.ToUpper();
						m_CharacterRarity.color = pet.rarityColor;
						// Pets store rarity as a name, which is converted to the number used in
						// the gem sprite name.
						m_RarityGem.SetSprite( "Gem_Big_0" + GSCharacter.rarityNumberForName( pet.rarity ) );
						m_PetImage.SetSprite( pet.image );
						m_PetImage.gameObject.SetActive( true );

						//Attempt to preload prefab to avoid lag spike when it is loaded for the first time
						GameObject prefab = DMBundleUtil.LoadAsset<GameObject>( pet.prefab );
						foreach( Transform child in m_PetAnimationParent )
							Destroy( child.gameObject );
						// The prefab is placed under the animation parent at the pet's vertical
						// offset; the static pet image is then hidden in favour of it.
						GameObject go = GameObject.Instantiate( prefab );
						go.transform.SetParent( m_PetAnimationParent );
						go.transform.localScale = Vector3.one;
						go.transform.localPosition = new Vector3( 0, pet.prefabYOffset, 0 );
						go.transform.rotation = Quaternion.identity;
						m_PetImage.gameObject.SetActive( false );
					}
				}
				else
					Debug.LogWarningFormat( "Unexpected ItemCategory for leaderboard main reward: {0}", (ItemCategory)gsItem.category );
			}
		}
	}	

	/// <summary>
	/// Only stores the ranks; they take effect the next time ShowEventRewards runs.
	/// </summary>
	public void SetCurrentRanks( int guildRank, int personalRank )
	{
		m_GuildRank = guildRank;
		m_PersonalRank = personalRank;
	}

	public void Button_SwitchRewardType()
	{
		// Any value other than guild switches to guild, so the toggle only alternates between the
		// two types.
		if (m_DisplayedType == TournamentType.guild)
		{
			m_DisplayedType = TournamentType.personal;
		}
		else
		{
			m_DisplayedType = TournamentType.guild;
		}
		this.ShowEventRewards();
	}

	/// <summary>
	/// Stores the type without refreshing; Setup or the switch button renders it.
	/// </summary>
	public void SetRewardType(TournamentType type)
	{
		m_DisplayedType = type;
	}
	
	public void ChangeTopConfig()
	{
		if (VillageManager.Instance != null)
		{
			// Passes false for all ten top-bar flags.
			VillageManager.Instance.SetTopVisible(false, false, false, false, false, false, false, false, false, false);
		}
	}
}
