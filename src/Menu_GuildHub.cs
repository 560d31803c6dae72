/*
 * Drives the guild hub menu, which lets a player browse and search guilds, create one, or edit
 * their own guild, beside a live 3D preview of the guild's titan. Setup picks the mode from
 * GuildHubType, asks GuildManager for the browse list, builds the flag and language pickers, fills
 * the form from the player's guild if there is one, and loads the titan model. Every form control
 * changes a current* field and then calls OnEndEdit, which recomputes whether the create or save
 * button is enabled. The preview is drawn by a hub camera into a RenderTexture that WaitAFrame
 * sizes to the raw image.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using System.Text.RegularExpressions;

public class menu_GuildHub : GameMenu, IGameMenu
{
	/// <summary>
	/// Camera or model placement for one titan, found by matching id against the titan id passed to
	/// LoadTitan; rot is Euler angles and size is the orthographic size given to the hub camera.
	/// </summary>
	[Serializable]
	public class PositionData
	{
		public int id;
		public Vector3 pos;
		public Vector3 rot;
		public float size;
	}

	/// <summary>
	/// Ties an affinity name to the highlight object that PropertyClick shows when that affinity
	/// filter is chosen.
	/// </summary>
	[Serializable]
	public class PropertySelect
	{
		public string affinity;
		public GameObject selectImage;
	}

	/// <summary>
	/// LoadTitan needs an entry with the titan's id in both arrays, because it reads pos and rot
	/// from the result without a null check.
	/// </summary>
	public PositionData[] titanValues;
	public PositionData[] cameraValues;

	public RectTransform rawImageRect;
	public RawImage rawImage;

	[SerializeField] private Button m_SearchButton;
	[SerializeField] private UIDesaturater m_SearchDesat;

	public GuildHubType currentType;
	/// <summary>
	/// Kept within GUILDPLAYERLEVELMIN..GUILDPLAYERLEVELMAX by the min level arrows.
	/// </summary>
	public int currentMinGuildPlayerLevel = 1;
	private const int GUILDPLAYERLEVELMIN = 1;
	private const int GUILDPLAYERLEVELMAX = 10;
	/// <summary>
	/// Highest index the language arrows can reach; VillageManager.languages must hold at least
	/// GUILDLANGUAGEMAX + 1 entries for them to index it.
	/// </summary>
	private const int GUILDLANGUAGEMAX = 14;

	public InputField searchFieldInput;
	public InputField guildNameInput;
	public InputField guildDescriptionInput;
	public GameObject blackBackground;
	public GameObject pickAFlagGO;
	public GameObject pickALanguageGO;
	public GameObject createButton;
	public GameObject createGuildGO;
	public GameObject searchGuildGO;
	public GameObject guildListItemPrefab;
	public Transform guildListTransform;
	public GameObject costButton;
	public GameObject editButton;
	public Text editButtonText;

	public GameObject tabCreate;
	public GameObject tabSearch;

	/// <summary>
	/// allGuildsGO and allGuilds are parallel lists: PopulateGuildList adds to both together, and
	/// PropertyClick and ChangeGuildEntries pair them by index.
	/// </summary>
	private List<GuildListItem> allGuildsGO = new List<GuildListItem>();
	private List<ServerObjects.GuildInfo> allGuilds = new List<ServerObjects.GuildInfo>();
	/// <summary>
	/// Holds the unfiltered browse result so the list can be restored when the search field is
	/// cleared.
	/// </summary>
	private List<ServerObjects.GuildInfo> defaultGuildInfos = new List<ServerObjects.GuildInfo>();

	public GameObject guildFlagItemPrefab;
	public Transform guildFlagTransform;

	public GameObject guildLanguageItemPrefab; 
	public Transform guildLanguageTransform;

	public Text guildTypeText;
	public Text minPlayerLevelText;
	public Text bannerText;
	public Text languageText;

	public Text bonusTitanText;

	public TooltipButton tooltipCreate;
	public TooltipButton tooltipEdit;

	public Mask createGuildMask;
	public Mask searchGuildMask;

	public GameObject emptyTitanBackground;
	public GameObject buttonBrowse;
	public GameObject emptyProperty;
	public GameObject buttonSwitch;
	public GameObject emptyPropertyIcon;

	/// <summary>
	/// Indexed by guild type value, so Open and Closed must map to 0 and 1 in this order.
	/// </summary>
	private List<string> guildTypes = new List<string>{ I2.Loc.ScriptLocalization.TXT_SCRIPTS_Guilds_Create_AnyoneCanJoin, I2.Loc.ScriptLocalization.TXT_SCRIPTS_Guilds_Create_Private};

	private GameObject currentTitanGO;
	public int currentGuildType = 0;
	public int currentTab;
	/// <summary>
	/// Zero means no titan chosen; creation is blocked and the empty titan placeholder is shown.
	/// </summary>
	private int currentTitanId = 0;
	private int currentFlag = 0;
	private int languageId = 0;
	public List<PropertySelect> propSelect = new List<PropertySelect>();

	public SpriteSwapper titanProperty;
	public Text titanName;
	public Text titanBonus;
	public SpriteSwapper guildFlag;
	public SpriteSwapper languageFlag;

	private List<GuildFlagItem> guildFlagItems = new List<GuildFlagItem>();

	public CanvasGroup canvasGroup;

	/// <summary>
	/// Gates GuildEditClick; OnEndEdit sets it to true only when the form differs from the stored
	/// guild.
	/// </summary>
	private bool canCreate = true;
	private bool canEdit = true;

	/// <summary>
	/// Copies the player's stored guild into the form fields and labels. It needs currentUser.guild
	/// and its guildInfo to be non-null, and it reads the language and flag sprites by the stored
	/// indices.
	/// </summary>
	public void FillGuildData()
	{
		currentTitanId = BlitzHelper.currentUser.guild.guildInfo.guildTitanID;
		currentMinGuildPlayerLevel = BlitzHelper.currentUser.guild.guildInfo.minPlayerLevel;
		currentGuildType = BlitzHelper.currentUser.guild.guildInfo.guildType;
		languageId = BlitzHelper.currentUser.guild.guildInfo.language;
		languageText.text = VillageManager.Instance.languages[languageId];
		guildNameInput.text = BlitzHelper.currentUser.guild.guildInfo.name;
		currentFlag = BlitzHelper.currentUser.guild.guildInfo.flag;
		guildFlag.SetSprite(VillageManager.Instance.GetGuildFlag(BlitzHelper.currentUser.guild.guildInfo.flag));
		languageFlag.SetSprite(VillageManager.Instance.GetLanguageFlag(BlitzHelper.currentUser.guild.guildInfo.language));

		guildTypeText.text = this.guildTypes[BlitzHelper.currentUser.guild.guildInfo.guildType];
		if (currentGuildType == (int)GuildType.Open)
		{
			guildTypeText.text = LocUtil.Localize(I2.Loc.ScriptLocalization.TXT_SCRIPTS_Guilds_Create_AnyoneCanJoin);
		}
		else
		{
			guildTypeText.text = LocUtil.Localize(I2.Loc.ScriptLocalization.TXT_SCRIPTS_Guilds_Create_Private);
		}
		minPlayerLevelText.text = I2.Loc.ScriptLocalization.TXT_UI_Generic_Level+" " + BlitzHelper.currentUser.guild.guildInfo.minPlayerLevel;
		guildDescriptionInput.text = BlitzHelper.currentUser.guild.guildInfo.description;
	}

	public void ChangeTopConfig()
	{
		// Guarded because the menu may be set up when no VillageManager instance exists.
		if (VillageManager.Instance != null ) { VillageManager.Instance.SetTopVisible(true, false, true, true, true, true, true); }
	}

	/// <summary>
	/// Builds the menu for the given mode. For Create and Search the canvas stays transparent until
	/// the browse reply arrives; Edit is shown at once. The flag and language pickers are built
	/// synchronously, so they exist before the browse callback runs. The order matters: the form is
	/// filled and the titan loaded before the tab choice, and OnEndEdit runs last so the buttons
	/// reflect the filled data.
	/// </summary>
	public void Setup(GuildHubType type)
	{
        canvasGroup.alpha = 0f;
        currentType = type;

        if (type == GuildHubType.Create || type == GuildHubType.Search)
        {
            Singleton<GuildManager>.Instance.Browse(delegate (ServerObjects.ServerObj_Response resp)
            {
                if (resp.success)
                {
                    if (resp.guildList != null)
                    {
                        // Kept as a copy so ChangedCharacters can put the full list back after a
                        // search.
                        defaultGuildInfos = resp.guildList.ToList();
                        PopulateGuildList(resp.guildList);
                        // Starts with every affinity shown and the All highlight on.
                        PropertyClick("All");
                    }

                    // Covers a player with no local guild whose browse reply carries guild info
                    // with an error code other than 6: a local Guild is built from it and, after
                    // the popup, the hub is swapped for the guild menu. The early return leaves
                    // the canvas transparent, because this menu is closing anyway.
                    if (BlitzHelper.currentUser.guild == null && resp.guildInfo != null && resp.guildInfo.errorCode != 6)
                    {
                        BlitzHelper.currentUser.guild = new Guild();
                        BlitzHelper.currentUser.guild.PopulateFromGuildInfo(resp.guildInfo);

                        PopupManager.Instance().NewOkayPopup(I2.Loc.ScriptLocalization.TXT_SCRIPTS_GuildAccept_Header, I2.Loc.ScriptLocalization.TXT_SCRIPTS_GuildAccept_Description, delegate
                        {
                            VillageManager.Instance.OpenMenu<menu_Guild>(VillageManager.MenuType.Menu_Guild, delegate (menu_Guild menu)
                            {
                                menu.Setup();
                            });
                            CloseMenu();
                        });
                        return;
                    }
                }
                else
                {
                    Debug.Log(resp);
                }
                canvasGroup.alpha = 1f;
                Singleton<LoadingManager>.Instance.HideSmallLoad();
            });
        }
        else
        {
            canvasGroup.alpha = 1f;
            Singleton<LoadingManager>.Instance.HideSmallLoad();
        }

		//fill out flags data
		for (int i = 0; i < VillageManager.Instance.flags.Count; i++)
		{
			// One picker item per entry in VillageManager.flags; each keeps its index as its ID,
			// which PickAFlagClick and OkayFlagClick use as the flag value.
			GameObject go = (GameObject)Instantiate(guildFlagItemPrefab);
			go.transform.SetParent(guildFlagTransform, false);
			go.transform.localScale = Vector3.one;

			GuildFlagItem flagItem = go.GetComponent<GuildFlagItem>();
			flagItem.Initialize(i);
			guildFlagItems.Add(flagItem);
		}

		// Language items use their index as ID, and that index is also the value stored in
		// languageId.
		for(int i = 0; i < VillageManager.Instance.languageFlags.Count; i++)
		{
			GameObject go = (GameObject)Instantiate(guildLanguageItemPrefab);
			go.transform.SetParent(guildLanguageTransform, false);
			go.transform.localScale = Vector3.one;

			GuildLanguageItem item = go.GetComponent<GuildLanguageItem>();
			item.Initialize(i);
			item.languageText.text = VillageManager.Instance.languages[i];
		}

		if ((BlitzHelper.currentUser.guild != null) && (BlitzHelper.currentUser.guild.guildInfo != null))
		{
			FillGuildData();
			// A titan id of 0 or lower loads nothing and shows the browse button instead.
			if (BlitzHelper.currentUser.guild.guildInfo.guildTitanID > 0)
			{
				LoadTitan(BlitzHelper.currentUser.guild.guildInfo.guildTitanID);
			}
			else
			{
				LoadTitan(0);
			}
		}
		else
		{
			// Without a guild the form starts at level 1 and flag 0, and keeps whatever languageId
			// already holds.
			currentMinGuildPlayerLevel = 1;
			minPlayerLevelText.text = I2.Loc.ScriptLocalization.TXT_UI_Generic_Level+" " + currentMinGuildPlayerLevel;

			currentFlag = 0;
			guildFlag.SetSprite(VillageManager.Instance.GetGuildFlag(currentFlag));
			languageFlag.SetSprite(VillageManager.Instance.GetLanguageFlag(languageId));

			LoadTitan(0);
			Debug.Log("We don't have a titan!");
		}
		
		if (type == GuildHubType.Edit)
		{
			// The guild name cannot be changed when editing, so DidGuildInfoChange never sees a
			// name difference from this field.
			guildNameInput.readOnly = true;
            guildNameInput.interactable = false;

			tabCreate.SetActive(false);
			tabSearch.SetActive(false);

			costButton.SetActive(false);
			editButton.SetActive(true);

			EditGuildClick();
		}
		else if (type == GuildHubType.Search)
		{
			searchGuildMask.enabled = false;  
			tabCreate.SetActive(false);
			tabSearch.SetActive(true);

			SearchGuildTabClick();
		}
		else
		{
			tabCreate.SetActive(true);
			tabSearch.SetActive(true);

			SearchGuildTabClick();
		}

        OnEndEdit();

        // The render texture is built a frame later, once layout has given rawImageRect its final
        // size.
        StartCoroutine(WaitAFrame());
    }

	/// <summary>
	/// Input field change hook; greys the cost button by the same three conditions OnEndEdit uses,
	/// without touching the tooltip.
	/// </summary>
	public void NameChange()
	{
		UIDesaturater.SetDesaturated(costButton, !HasEnoughCoins() || currentTitanId == 0 || !ValidateGuildName(guildNameInput.text));
	}

	/// <summary>
	/// Waits until the end of the frame, releases any texture the hub camera already had, then
	/// gives it a new one sized to the image rect with a 24-bit depth buffer. The rect size is
	/// truncated to int, so a 300.7 by 200.2 rect gives a 300 by 200 texture.
	/// </summary>
	private IEnumerator WaitAFrame()
	{
		yield return new WaitForEndOfFrame();
		if(VillageManager.Instance.menuGuildHubCamera.targetTexture != null)
		{	
			VillageManager.Instance.menuGuildHubCamera.targetTexture.Release();
		}
		VillageManager.Instance.menuGuildHubCamera.targetTexture = new RenderTexture((int)rawImageRect.rect.width, (int)rawImageRect.rect.height, 24);
		rawImage.texture = VillageManager.Instance.menuGuildHubCamera.targetTexture;

		VillageManager.Instance.SetGuildHubCamera(true);
	}

	/// <summary>
	/// Shows the titan with the given id, or the empty state for 0. The old model is destroyed
	/// first, and the new one arrives later through the loader callback, which is when
	/// currentTitanGO is set. Because OnEndEdit runs right after currentTitanId changes, the button
	/// states track the new choice. The labels below come from the guild's titan data when the
	/// player has a guild, or from GSCharacter with a level of 1 otherwise.
	/// </summary>
	public void LoadTitan(int id)
	{
		if (currentTitanGO != null)
		{
			Destroy(currentTitanGO);
		}
		Debug.Log("Menu_GuildHub LoadTitan id = "+id);
		float scale = 1.0f;

		currentTitanId = id;
		OnEndEdit();

		if (currentTitanId > 0)
		{
			PositionData activeData = titanValues.Where(x=>x.id == id).FirstOrDefault();
			PositionData cameraData = cameraValues.Where(x => x.id == id).FirstOrDefault();
			VillageManager.Instance.menuGuildHubCamera.transform.position = cameraData.pos;
			VillageManager.Instance.menuGuildHubCamera.transform.rotation = Quaternion.Euler(cameraData.rot);
			VillageManager.Instance.menuGuildHubCamera.orthographicSize = cameraData.size;

			MenuModelLoader.Load3DModel (id, null, activeData.pos, Quaternion.Euler (activeData.rot), scale, VillageManager.Instance.menuGuildHubCamera, gameObject, delegate (GameObject go) {
				if (go) {
					// Moves the loaded model onto the character layer so the guild hub camera can
					// draw it.
					Core.Util.SetLayer (go, LayerMask.NameToLayer ("character layer"));
					currentTitanGO = go;
					currentTitanGO.transform.localScale = new Vector3 (scale, scale, scale);
				}
			}); 

			UIDesaturater.SetDesaturated(costButton, !HasEnoughCoins() || currentTitanId == 0 || !ValidateGuildName(guildNameInput.text));
		}

		// In a guild, even id 0 goes down this path and shows the switch button, since a guild
		// already owns a titan slot.
		if (BlitzHelper.currentUser.guild != null)
		{
			BlitzHelper.currentUser.guild.RefreshTitanData(id);
			Debug.Log("Refreshing Titan Data on GuildHub in a guild");
			if (titanProperty != null && BlitzHelper.currentUser.guild.Titan != null)
			{
				titanProperty.SetSprite(BlitzHelper.currentUser.guild.Titan.affinityImage);
			}
			if (titanName != null && BlitzHelper.currentUser.guild.Titan != null)
			{
				titanName.text = BlitzHelper.currentUser.guild.Titan.localizedDisplayName.ToUpper();
			}
			if (bonusTitanText != null)
			{
				// The bonus uses the guild's level for this titan, falling back to level 1 when
				// the guild has no entry for it.
				ServerObjects.TitanListData titan = BlitzHelper.currentUser.guild.guildInfo.titanList.Values.Where(x=>x.titanID == currentTitanId).FirstOrDefault();
				menu_Guild.SetTitanBonusText(bonusTitanText, currentTitanId, titan != null ? titan.level : 1);
			}

            buttonBrowse.SetActive(false);
            buttonSwitch.SetActive(true);
			SetTitanDataActive(true);

            gameObject.SetActive(true);
        }
		else 
		{
			if (id > 0)
			{
			GSCharacter character = GSCharacter.ByClassID(id);
			titanProperty.gameObject.SetActive(true);
			titanName.gameObject.SetActive(true);
			Debug.Log("Refreshing Titan Data on GuildHub NOT in a guild");
			if (titanProperty != null)
			{
				titanProperty.SetSprite(character.affinityImage);
			}
			if (titanName != null)
			{
				titanName.text = character.localizedDisplayName.ToUpper();
			}
			if (bonusTitanText != null)
			{
				bonusTitanText.text = I2.Loc.ScriptLocalization.TXT_SCRIPTS_GuildHub_NullTitanData;
			}
			if (bonusTitanText != null)
			{
				menu_Guild.SetTitanBonusText(bonusTitanText, id, 1);
			}

            buttonSwitch.SetActive(true);
			buttonBrowse.SetActive(false);
			SetTitanDataActive(true);
			}
			else
			{
				if (bonusTitanText != null)
				{
					this.bonusTitanText.text = I2.Loc.ScriptLocalization.TXT_SCRIPTS_GuildHub_NullTitanData;
				}

                buttonBrowse.SetActive(true);
                buttonSwitch.SetActive(false);
				SetTitanDataActive(false);
			}
		}
	}

	/// <summary>
	/// true hides the empty titan placeholders; false shows them.
	/// </summary>
	public void SetTitanDataActive(bool enable)
	{
		emptyTitanBackground.SetActive(!enable);
		emptyPropertyIcon.SetActive(!enable);
	}

	/// <summary>
	/// Appends a list item for each guild that is not Closed. Closed guilds are left out of
	/// browsing, but they can still come back from a search. Both parallel lists grow together, so
	/// indices stay aligned.
	/// </summary>
	private void PopulateGuildList(ServerObjects.GuildInfo[] guilds)
	{
		for (int i = 0; i<guilds.Length; i++)
		{
			//if they're not browseable we don't show them!  Doesn't mean they can't be found with search though.
			if (guilds[i].guildType == (int)GuildType.Closed)
			{
				continue;
			}
			Debug.Log(guilds[i].name);
			GameObject go = (GameObject)Instantiate(guildListItemPrefab);
			go.transform.SetParent(guildListTransform, false);
			go.transform.localScale = Vector3.one;

			GuildListItem item = go.GetComponent<GuildListItem>();
			item.Initialize(guilds[i]);
			allGuildsGO.Add(item);
			allGuilds.Add(guilds[i]);
		}
	}

	/// <summary>
	/// Filters the guild list by titan affinity. It highlights the matching propSelect entry and
	/// shows only the entries whose titan affinity equals property, or all of them for "All". Every
	/// entry in allGuilds is toggled, so this also re-shows rows that ChangeGuildEntries had
	/// hidden.
	/// </summary>
	public void PropertyClick(string property)
	{
		Debug.Log("PropertyClick = "+property);
		for (int i = 0; i < propSelect.Count; i++)
		{
			propSelect[i].selectImage.SetActive(propSelect[i].affinity == property);
		}

		//after property is selected toggle the guild entries
		for (int j = 0; j < allGuilds.Count; j++)
		{
			GSCharacter character = GSCharacter.ByClassID(allGuilds[j].guildTitanID);

			if (character.affinity == property || property == "All")
			{
				allGuildsGO[j].gameObject.SetActive(true);
			}
			else
			{
				allGuildsGO[j].gameObject.SetActive(false);
			}
		}
	}

	public void SearchClick()
	{
		// At least three characters are required; "ab" opens the NotEnoughCharacters tooltip
		// instead.
		if (!string.IsNullOrEmpty(searchFieldInput.text) && (searchFieldInput.text.Length > 2))
		{
            // The button and the field stay locked until the search reply returns, which stops a
            // second request while one is pending.
            m_SearchButton.interactable = false;
            m_SearchDesat.SetGreyscaled(true);
            searchFieldInput.interactable = false;

            Singleton<GuildManager>.Instance.SearchForGuild(searchFieldInput.text, delegate (ServerObjects.ServerObj_Response response)
			{
				ChangeGuildEntries(response.guildList);

                m_SearchButton.interactable = true;
                m_SearchDesat.SetGreyscaled(false);
                searchFieldInput.interactable = true;
            });
        }
		else 
		{
			Tooltip.Get().OpenTooltip("NotEnoughCharacters");
		}
	}

	/// <summary>
	/// Input field change hook: clearing the field restores the browse list, and the text turns
	/// grey when empty.
	/// </summary>
	public void ChangedCharacters()
	{
		if(string.IsNullOrEmpty(searchFieldInput.text) == true)
		{
				ChangeGuildEntries(defaultGuildInfos.ToArray());
		}

		searchFieldInput.textComponent.color = string.IsNullOrEmpty(searchFieldInput.text) ? Color.grey : Color.white;
	}

	/// <summary>
	/// Reuses existing list rows before it creates new ones. With 3 rows and 5 guilds, rows 0-2 are
	/// reinitialized, three are removed from the front of newGuilds, and guilds[3] and guilds[4]
	/// are appended. With 3 rows and 2 guilds, row 2 is hidden and nothing is added. Null guilds
	/// hide every row.
	/// </summary>
	private void ChangeGuildEntries(ServerObjects.GuildInfo[] guilds)
	{
		if (allGuildsGO.Count <= 0 && guilds != null)
		{
			PopulateGuildList(guilds);
		}
		else
		{
			List<ServerObjects.GuildInfo> newGuilds = guilds != null ? guilds.ToList() : new List<ServerObjects.GuildInfo>();
			for (int i = 0; i < allGuildsGO.Count; i++)
			{
				if (guilds != null && guilds.Length > i)
				{
					allGuildsGO[i].Initialize(guilds[i]);
					allGuildsGO[i].gameObject.SetActive(true);
					allGuilds[i] = guilds[i];
					// Dropping one from the front per reused row leaves exactly the guilds that
					// still have no row.
					newGuilds.RemoveAt(0);
				}
				else
				{
					allGuildsGO[i].gameObject.SetActive(false);
				}
			}

			if (newGuilds.Count > 0)
			{
				PopulateGuildList(newGuilds.ToArray());
			}
		}
	}

	/// <summary>
	/// The two masks and panels are toggled opposite to each other so only the chosen tab's panel
	/// is visible.
	/// </summary>
	public void CreateGuildTabClick()
	{
		bannerText.text = I2.Loc.ScriptLocalization.TXT_UI_Guilds_Create_Title;

		createGuildMask.enabled = false;
		searchGuildMask.enabled = true;

		createGuildGO.SetActive(true);
		searchGuildGO.SetActive(false);

	}

	public void SearchGuildTabClick()
	{
		bannerText.text = I2.Loc.ScriptLocalization.TXT_UI_Guilds_Search_Title;

		createGuildMask.enabled = true;
		searchGuildMask.enabled = false;

		createGuildGO.SetActive(false);
		searchGuildGO.SetActive(true);
	}

	/// <summary>
	/// Shows the create form with the edit title; both masks are off because Edit hides both tabs.
	/// </summary>
	public void EditGuildClick()
	{
		bannerText.text = I2.Loc.ScriptLocalization.TXT_UI_Guilds_Edit_Title;

		createGuildMask.enabled = false;
		searchGuildMask.enabled = false;  

		createGuildGO.SetActive(true);
		searchGuildGO.SetActive(false);
	}

	/// <summary>
	/// Sends the form to GuildManager.Edit. Nothing is sent while canEdit is false, that is, while
	/// the form matches the stored guild. It builds the same GuildInfo fields as GuildCreateClick.
	/// </summary>
	public void GuildEditClick()
	{
		if (!canEdit) { return; }

		Guild newGuild = new Guild();
		newGuild.guildInfo = new ServerObjects.GuildInfo();
		newGuild.guildInfo.name = guildNameInput.text;
		newGuild.guildInfo.description = guildDescriptionInput.text;
		newGuild.guildInfo.guildType = currentGuildType;
		newGuild.guildInfo.minPlayerLevel = currentMinGuildPlayerLevel;
		newGuild.guildInfo.language = languageId;
		newGuild.guildInfo.flag = currentFlag;
		newGuild.guildInfo.flagColour = 0;
		newGuild.guildInfo.guildTitanID = currentTitanId;

		Singleton<GuildManager>.Instance.Edit(newGuild, delegate (ServerObjects.ServerObj_Response resp) { 
			Singleton<LoadingManager>.Instance.DisableInputBlocker();
			if (resp.success)
			{
				Debug.Log("Edit Guild Success!");
				// The response is loaded first, and then the locally chosen titan and its level
				// and exp from titanList are written over it. titanData is dereferenced, so the
				// guild's titanList must contain the chosen titan.
				BlitzHelper.currentUser.guild.PopulateFromGuildInfo(resp.guildInfo);
				BlitzHelper.currentUser.guild.guildInfo.guildTitanID = currentTitanId;
				var titanData = BlitzHelper.currentUser.guild.guildInfo.titanList.Values.Where(x=> x.titanID == currentTitanId).FirstOrDefault();
				BlitzHelper.currentUser.guild.guildInfo.currentTitanLvl = titanData.level;
				BlitzHelper.currentUser.guild.guildInfo.currentTitanExp = titanData.exp;
				BlitzHelper.currentUser.guild.RefreshTitanData(currentTitanId);
				CloseMenu();

				// Other guild menus that are already open get refreshed so they show the edited
				// values.
				if (VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_Guild))
				{
					menu_Guild menu = VillageManager.Instance.GetMenu<menu_Guild>(VillageManager.MenuType.Menu_Guild);
                    menu.RefreshGuildInfo(true);
				}
				if (VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_GuildMembers))
				{
					menu_GuildMembers menu = VillageManager.Instance.GetMenu<menu_GuildMembers>(VillageManager.MenuType.Menu_GuildMembers);
					menu.RefreshGuildData();
				}
			}
			else
			{
				PopupManager.Instance().NewYesNoPopup(I2.Loc.ScriptLocalization.TXT_SCRIPTS_Connection_FatalError, resp.error, delegate (bool arg0)
				{
					if (arg0)
                    {
                        
                    }
				});
			}
			Debug.Log(resp);
		} );
	}

	/// <summary>
	/// Checks run in order: enough coins (the lookup passes true here), a titan chosen, a non-empty
	/// name that matches the validation regex, then the profanity filter. Only after all of them
	/// pass does it block input and send the request.
	/// </summary>
	public void GuildCreateClick()
	{
		if(!BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, GSProperties.ByIdAsInt("guild creation cost"), true))
		{
			return;
		}

		if (currentTitanId == 0) { return; }
		if (guildNameInput.text == string.Empty || !ValidateGuildName(guildNameInput.text)) { return; }

		if (BadwordsFilter.ContainsBadWords(guildNameInput.text))
		{
			PopupManager.Instance().NewOkayPopup(I2.Loc.ScriptLocalization.TXT_SCRIPTS_AccountName_InvalidName, I2.Loc.ScriptLocalization.TXT_SCRIPTS_AccountName_NameContainsProfanity);
			return;
		}

		tooltipCreate.enabled = false;
		tooltipCreate.ForceOff();

		Singleton<LoadingManager>.Instance.EnableInputBlocker();

        Guild newGuild = new Guild();
		newGuild.guildInfo = new ServerObjects.GuildInfo();
		newGuild.guildInfo.name = guildNameInput.text;
		newGuild.guildInfo.description = guildDescriptionInput.text;
		newGuild.guildInfo.guildType = currentGuildType;
		newGuild.guildInfo.minPlayerLevel = currentMinGuildPlayerLevel;
		newGuild.guildInfo.language = languageId;
		newGuild.guildInfo.flag = currentFlag;
		newGuild.guildInfo.flagColour = 0;
		newGuild.guildInfo.guildTitanID = currentTitanId;

		Singleton<GuildManager>.Instance.Create(newGuild, delegate (ServerObjects.ServerObj_Response resp) { 
			Singleton<LoadingManager>.Instance.DisableInputBlocker();
			if (resp.success)
			{
				// errorCode 1 is a name rejected by the server; the popup then depends on length,
				// so a 3-character name gets the too-short message and a 16-character one gets the
				// too-long message.
				if (resp.errorCode == 1)
				{
					if (guildNameInput.text.Length < 4)
					{
						PopupManager.Instance().NewOkayPopup(I2.Loc.ScriptLocalization.TXT_SCRIPTS_GuildHub_GuildCreateErrorTooShortTitle, I2.Loc.ScriptLocalization.TXT_SCRIPTS_GuildHub_GuildCreateErrorTooShortMessage);
					}
					else if (guildNameInput.text.Length > 15)
					{
						PopupManager.Instance().NewOkayPopup(I2.Loc.ScriptLocalization.TXT_SCRIPTS_GuildHub_GuildCreateErrorTooLongTitle, I2.Loc.ScriptLocalization.TXT_SCRIPTS_GuildHub_GuildCreateErrorTooLongMessage);
					}
					else
					{
						PopupManager.Instance().NewOkayPopup(I2.Loc.ScriptLocalization.TXT_SCRIPTS_GuildHub_InvalidGuildNameTitle, I2.Loc.ScriptLocalization.TXT_SCRIPTS_GuildHub_InvalidGuildNameMessage);
					}
				}
				else if (resp.errorCode == 2)
				{
					PopupManager.Instance().NewOkayPopup(I2.Loc.ScriptLocalization.TXT_SCRIPTS_GuildHub_GuildNameAlreadyInUseTitle, I2.Loc.ScriptLocalization.TXT_SCRIPTS_GuildHub_GuildNameAlreadyInUseMessage);
				}
				else if (resp.errorCode != 0)
				{
					PopupManager.Instance().NewOkayPopup(I2.Loc.ScriptLocalization.TXT_SCRIPTS_GuildHub_GuildCreateErrorGenericTitle, I2.Loc.ScriptLocalization.TXT_SCRIPTS_GuildHub_GuildCreateErrorGenericMessage);
				}
				else
				{
					// The locally built Guild is stored only when the server returned a positive
					// guild id. The menu switch happens whether or not it does.
					if (resp.guildID > 0)
					{
						Debug.Log("Saving guild to local User");
						BlitzHelper.currentUser.guild = newGuild;
						Singleton<AnalyticsManager>.Instance.GuildCreated();
					}

					VillageManager.Instance.OpenMenu<menu_Guild>(VillageManager.MenuType.Menu_Guild, delegate (menu_Guild menu)
					{
						menu.Setup();
						// The hub is closed only after the guild menu has opened.
						CloseMenu();
					});
					QuestManager.Instance.OnGuildJoinedOrCreated();
				}
			}
		});
	}

	/// <summary>
	/// Only two guild types exist, so each arrow flips between Open and Closed.
	/// </summary>
	public void GuildTypeLeftClick()
	{
		if (currentGuildType == (int)GuildType.Open)
		{
			currentGuildType = (int)GuildType.Closed;
			guildTypeText.text = LocUtil.Localize(I2.Loc.ScriptLocalization.TXT_SCRIPTS_Guilds_Create_Private);
		}
		else
		{
			currentGuildType = (int)GuildType.Open;
			guildTypeText.text = LocUtil.Localize(I2.Loc.ScriptLocalization.TXT_SCRIPTS_Guilds_Create_AnyoneCanJoin);
		}
        OnEndEdit();

    }

	public void GuildTypeRightClick()
	{
		GuildTypeLeftClick();
	}

	public void GuildMinLevelLeftClick()
	{
		// Clamping keeps the value in bounds: at level 1 a left click gives 0, which clamps back
		// to 1, and at 10 a right click stays at 10.
		currentMinGuildPlayerLevel--;
		currentMinGuildPlayerLevel = Mathf.Clamp(currentMinGuildPlayerLevel,GUILDPLAYERLEVELMIN, GUILDPLAYERLEVELMAX);
		minPlayerLevelText.text = I2.Loc.ScriptLocalization.TXT_UI_Generic_Level+" " + currentMinGuildPlayerLevel;
		OnEndEdit();
    }

	public void GuildMinLevelRightClick()
	{
		currentMinGuildPlayerLevel++;
		currentMinGuildPlayerLevel = Mathf.Clamp(currentMinGuildPlayerLevel,GUILDPLAYERLEVELMIN, GUILDPLAYERLEVELMAX);
		minPlayerLevelText.text = I2.Loc.ScriptLocalization.TXT_UI_Generic_Level+" " + currentMinGuildPlayerLevel;
		OnEndEdit();
    }

	public void LanguageLeftClick()
	{
		// Stops at the ends instead of wrapping: 0 stays 0 on left and 14 stays 14 on right.
		languageId--;
		languageId = Mathf.Clamp(languageId, 0, GUILDLANGUAGEMAX);
		languageText.text = VillageManager.Instance.languages[languageId];
		OnEndEdit();
    }

	public void LanguageRightClick()
	{
		languageId++;
		languageId = Mathf.Clamp(languageId, 0, GUILDLANGUAGEMAX);
		languageText.text = VillageManager.Instance.languages[languageId];
		OnEndEdit();
    }

	/// <summary>
	/// Preselects the item for the current flag before the picker opens, so the picker shows what
	/// is already chosen.
	/// </summary>
	public void PickAFlagClick()
	{
		blackBackground.SetActive(true);

		GuildFlagItem flagItem = guildFlagItems.FirstOrDefault(x=>x.ID == currentFlag);
		if (flagItem != null )
		{
			flagItem.Click();
		}

		ZoopAnimation.StartZoop(pickAFlagGO, true);
	}

	public void ClosePickAFlag()
	{
		blackBackground.SetActive(false);
		ZoopAnimation.StartZoop(pickAFlagGO, false);
	}

	public void PickALanguageClick()
	{
		blackBackground.SetActive(true);
		ZoopAnimation.StartZoop(pickALanguageGO, true);
	}

	public void CloseLanguage()
	{
		blackBackground.SetActive(false);
		ZoopAnimation.StartZoop(pickALanguageGO, false);
	}

	/// <summary>
	/// Switches off the hub camera and drops the preview model before the base close runs; the
	/// unload is keyed by the titan id currently shown.
	/// </summary>
	public override void OnMenuClose()
	{
		VillageManager.Instance.SetGuildHubCamera(false);
		if (currentTitanGO != null)
		{
			Destroy(currentTitanGO);
		}
		MenuModelLoader.Unload3DModel(currentTitanId);
		base.OnMenuClose();
	}

	/// <summary>
	/// The first argument tells the gods menu whether the player has no guild yet.
	/// </summary>
	public void SwitchGod()
	{
		VillageManager.Instance.OpenMenu<menu_GuildGods>(VillageManager.MenuType.Menu_GuildGods, delegate(menu_GuildGods menu)
        {
            menu.Setup(BlitzHelper.currentUser.guild == null, currentTitanId);
        });
	}

	/// <summary>
	/// Compares the form with the stored guild and returns on the first difference. It needs
	/// currentUser.guild, so it is only called in Edit mode. A titan difference also sends an
	/// analytics event on each call, and OnEndEdit calls it after every edit.
	/// </summary>
	public bool DidGuildInfoChange()
	{
		if (currentTitanId != BlitzHelper.currentUser.guild.guildInfo.guildTitanID) 
		{
			Singleton<AnalyticsManager>.Instance.GuildTitanChanged(currentTitanId);
			return true;}
		if (guildNameInput.text != BlitzHelper.currentUser.guild.guildInfo.name) { return true; }
		if (guildDescriptionInput.text != BlitzHelper.currentUser.guild.guildInfo.description) { return true; }
		if (languageId != BlitzHelper.currentUser.guild.guildInfo.language) { return true; }
		if (currentGuildType != BlitzHelper.currentUser.guild.guildInfo.guildType) { return true; }
		if (currentMinGuildPlayerLevel != BlitzHelper.currentUser.guild.guildInfo.minPlayerLevel) { return true; }
		if (currentFlag != BlitzHelper.currentUser.guild.guildInfo.flag) { return true; }

		return false;
	}

	/// <summary>
	/// Central refresh after any form change. In Edit mode the button reads Save and is enabled
	/// only when something changed, and its tooltip shows only while nothing has changed. In the
	/// other modes the create tooltip explains the first missing piece (name before titan), the
	/// tooltip stays off when coins are short, and the cost button is greyed if coins, titan or a
	/// valid name is missing.
	/// </summary>
	public void OnEndEdit()
	{
		if (currentType == GuildHubType.Edit)
		{
			bool guildInfoChanged = DidGuildInfoChange();
			if (guildInfoChanged)
			{
				editButtonText.text = LocUtil.Localize(I2.Loc.ScriptLocalization.TXT_UI_GuildMenu_Save).ToUpper();
			}
			else
			{
				editButtonText.text = LocUtil.Localize(I2.Loc.ScriptLocalization.TXT_UI_GuildMenu_Edit).ToUpper();
			}

            canEdit = guildInfoChanged;
            tooltipEdit.enabled = !guildInfoChanged;

            UIDesaturater.SetDesaturated(editButton, !guildInfoChanged);
        }
		else 
		{
			if (!HasEnoughCoins())
			{
				tooltipCreate.enabled = false;
			}
			else if (guildNameInput.text == string.Empty)
			{
				tooltipCreate.SetTooltip("MissingGuildName");
				tooltipCreate.enabled = true;
			}
			else if (currentTitanId == 0)
			{
				tooltipCreate.SetTooltip("MissingTitan");
				tooltipCreate.enabled = true;
			}
			else 
			{
				tooltipCreate.enabled = false;
			}
            
			UIDesaturater.SetDesaturated(costButton, !HasEnoughCoins() || currentTitanId == 0 || !ValidateGuildName(guildNameInput.text));
		}
	}

	public bool HasEnoughCoins()
	{
		// Same coin check as GuildCreateClick, but it passes false as the last argument.
		return BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, GSProperties.ByIdAsInt("guild creation cost"), false);
	}

	//OK FLAG BUTTON
	public void OkayFlagClick()
	{
		// Uses the selection held statically by GuildFlagItem; if nothing is selected the picker
		// stays open.
		if (GuildFlagItem.currentFlagSelected != null)
		{
			currentFlag = GuildFlagItem.currentFlagSelected.ID;
			guildFlag.SetSprite(VillageManager.Instance.GetGuildFlag(currentFlag));

			ZoopAnimation.StartZoop(pickAFlagGO, false);
			blackBackground.SetActive(false);
            OnEndEdit();
        }
	}

	//OK LANGUAGE BUTTON 
	public void OkayLanguageClick()
	{
		if (GuildLanguageItem.currentLanguageSelected != null)
		{
			// The label is taken from the selected item's index, which then becomes languageId.
			languageText.text = VillageManager.Instance.languages[GuildLanguageItem.currentLanguageSelected.ID];
			languageId = GuildLanguageItem.currentLanguageSelected.ID;

			ZoopAnimation.StartZoop(pickALanguageGO, false);
			blackBackground.SetActive(false);
            OnEndEdit();
        }
	}

	public void OnPropertyClicked()
	{

        // Opens the tooltip keyed by the current titan's affinity name.
        GSCharacter character = GSCharacter.ByClassID(currentTitanId);

        Tooltip.Get().OpenTooltip(character.affinity);
    }

	/// <summary>
	/// True when the server-provided pattern finds at least one match anywhere in the input; it
	/// matches the whole name only if the pattern is anchored. The regex is rebuilt on every call.
	/// </summary>
	private bool ValidateGuildName(string input)
	{
        Regex regex = new Regex(GSProperties.ByIdAsString("guild_validation_regex"));

		return regex.Matches(input).Count > 0;
    }

    /// <summary>
    /// Create shows both tabs and starts on Search; Search shows only the search tab; Edit hides
    /// both tabs and opens the form with the name locked.
    /// </summary>
    public enum GuildHubType
    {
        Create,
        Edit,
        Search
    }
    
}
