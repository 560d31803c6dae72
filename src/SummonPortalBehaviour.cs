/*
 * Runs the 3D summoning portal in the village. Activate tweens the village camera to a fixed view
 * and switches the idle portal sequence for the active one. StartSummonSequence and SpawnHero mark
 * a summon as running, clear the previous result and start an asynchronous hero model load.
 * Whichever comes first, OnModelLoaded or the 8 second timeout in WaitForTimeout, calls
 * SpawnShared, which starts the timers, rarity FX, summon key and audio. Update then counts these
 * timers down to reveal the hero, open the summoner menu's results and, for hero piece summons,
 * swap the hero model for the piece prefab.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class SummonPortalBehaviour : MonoBehaviour, IGameMenu {
    public AnimationCurve m_HeroPieceZingCurve;
    public Transform m_HeroPieceAnimationTarget;

    /// <summary>
    /// SpawnShared indexes this by rarity minus one, clamped to the array. Rarity 1 uses element 0,
    /// and any rarity past the end uses the last element.
    /// </summary>
    public GameObject[] m_SummoningFXPrefab = new GameObject[5]; // Resize this array to the number of rarities.
    public GameObject m_SummoningFXPrefabTutorial;
    public GameObject m_HeroPieceFXPrefab;
    public GameObject m_ActiveSequencePrefab;
    public GameObject m_IdleSequencePrefab;
    public GameObject m_LoadingFXPrefab;
    public Material m_Material;
    /// <summary>
    /// StartSummonSequence matches the summon's prefabName against these names to set mKeyIndex.
    /// SpawnShared loads the matched name from bundles to replace the "keyGold_B" placeholder in
    /// the summon FX.
    /// </summary>
    public string[] m_KeyNames = new string[0];
    /// <summary>
    /// Indexed by hero piece quantity minus one, clamped. A quantity of 3 with two prefabs picks
    /// element 1.
    /// </summary>
    public GameObject[] m_HeroPiecePrefabs = new GameObject[0];
    [System.Serializable]
    public struct ItemModel {
        public GameObject prefab;
        public int id;
    }
    public ItemModel[] m_ItemModels = new ItemModel[0];
    public Transform[] m_ItemLocators = new Transform[0];
    /// <summary>
    /// Passed to MenuModelLoader.Load3DModel as the model's maximum scale.
    /// </summary>
    public float m_MaxScale = 0.85f;
    /// <summary>
    /// Seconds from SpawnShared until the result UI opens. The hero becomes visible once fewer than
    /// 0.5 seconds remain.
    /// </summary>
    public float m_SummonDuration = 2.5f;

    /// <summary>
    /// Recorded in Start, before Activate tweens the camera away.
    /// </summary>
    private Vector3 mainCameraDefaultPos;
    private Vector3 mainCameraDefaultEulers;

    /// <summary>
    /// Set by StartSummonSequence and SpawnHero and checked there to reject a second summon.
    /// Cleared by a skip or by Update once loading and both timers have finished.
    /// </summary>
    private bool m_IsSummoning = false;
    private GameObject mSummonFX = null;
    private GameObject mHeroPieceFX = null;
    private GameObject mActiveObject = null;
    private GameObject mIdleObject = null;
    private GameObject mLoadingFX = null;
    /// <summary>
    /// Holds the loaded hero model, or the empty container from SpawnItems. mSummonObject2 holds
    /// the hero piece prefab instance.
    /// </summary>
    public GameObject mSummonObject1 = null;
    public GameObject mSummonObject2 = null;
    private GameObject mUIObject1 = null;
    private GameObject mUIObject2 = null;
    private GameObject villageSummonRef;

    /// <summary>
    /// Stays at its previous value, 0 by default, when no key name matches.
    /// </summary>
    private int mKeyIndex;
    private int m_Rarity;
    /// <summary>
    /// -1 until the first SpawnHero. Used to unload the previous model before a new load.
    /// </summary>
    private int m_HeroID = -1;
    private bool m_SummonIsHeroPieces = false;
    /// <summary>
    /// True from StartSummonSequence or SpawnHero until the model loads or the timeout fires.
    /// OnModelLoaded uses it to discard a model that arrives after the timeout.
    /// </summary>
    private bool m_WaitingForHero = false;
    /// <summary>
    /// Set when a skip is requested while still loading. SpawnShared consumes it.
    /// </summary>
    private bool m_SkipSequence = false;

    /// <summary>
    /// A timer is inactive at or below zero, because Update only counts down positive values.
    /// </summary>
    private float mCameraAnimationTimer = -1.0f;
    private float mCharacterTimer = -1.0f;
    private float mHeroPieceTimer = -1.0f;

    public bool IsSummoning() {
        return m_IsSummoning;
    }

    /// <summary>
    /// Both sequences are parented at the portal origin and moved to the character layer. The
    /// active one stays hidden until Activate's delay expires. The whole portal is then
    /// deactivated, so it only appears when Activate turns it on.
    /// </summary>
    void Start() {
        if (villageSummonRef == null) {
            villageSummonRef = GameObject.Find("Village_03_Material(SummoningStone_01)_LMI(0)");
        }

        mainCameraDefaultPos = VillageManager.Instance.villageCamera.transform.position;
        mainCameraDefaultEulers = VillageManager.Instance.villageCamera.transform.eulerAngles;

        mIdleObject = GameObject.Instantiate(m_IdleSequencePrefab);
        mIdleObject.transform.parent = transform;
        mIdleObject.transform.localPosition = Vector3.zero;
        mIdleObject.transform.localRotation = Quaternion.identity;
        SetLayer(mIdleObject);

        mActiveObject = GameObject.Instantiate(m_ActiveSequencePrefab);
        mActiveObject.transform.parent = transform;
        mActiveObject.transform.localPosition = Vector3.zero;
        mActiveObject.transform.localRotation = Quaternion.identity;
        SetLayer(mActiveObject);
        mActiveObject.SetActive(false);

        gameObject.SetActive(false);
    }

    public void Activate() {
        // Both tweens take 0.5 seconds, which is longer than the 0.05 second delay before the
        // portal sequences switch.
        VillageManager.Instance.villageCamera.transform.DOMove(new Vector3(-32.00f, 8.01f, 105.70f), 0.5f); //Hard locked value from level design
        VillageManager.Instance.villageCamera.transform.DORotate(new Vector3(8.8f, 70.3f, 1.37f), 0.5f); //Hard locked value from level design

        VillageManager.Instance.m_DarkSummonBG.SetActive(true);

        mCameraAnimationTimer = 0.050f; // Delay transition until camera is nearly there to avoid skipping first animation frame

        // turn off summoning stone in village
        if (VillageManager.Instance.m_assetHandler.m_EnvironmentManager != null)
            VillageManager.Instance.m_assetHandler.m_EnvironmentManager.m_SummoningStone.SetActive(false);

        // Turning the object on lets Update run the camera timer set above.
        gameObject.SetActive(true);

        if (VillageManager.Instance.m_SummonAlertKey != null)
            VillageManager.Instance.m_SummonAlertKey.SetShowable(false);
    }

    /// <summary>
    /// Hides the village bottom bar and sets the top bar through SetTopVisible's flags. Does
    /// nothing when no VillageManager exists.
    /// </summary>
    public void ChangeTopConfig() {
        if (VillageManager.Instance != null) {
            VillageManager.Instance.SetBottomVisible(false);
            VillageManager.Instance.SetTopVisible(false, true, true, /*IMPORTANT*/ true, true, true, true, false, false, false);
        }
    }

    /// <summary>
    /// Depth-first: sets obj and every descendant to the character layer.
    /// </summary>
    void SetLayer(GameObject obj) {
        obj.layer = LayerMask.NameToLayer("character layer");
        foreach (Transform child in obj.transform) {
            SetLayer(child.gameObject);
        }
    }

    /// <summary>
    /// Clears the model and loading FX from any previous summon and unloads the last hero by
    /// m_HeroID. It then spawns fresh loading FX and looks up the key index. Setting
    /// m_WaitingForHero here makes a skip request from now on wait until SpawnShared.
    /// </summary>
    public void StartSummonSequence(GSSummonKey summonData) {
        if(m_IsSummoning) {
            Debug.LogError("SummonPortalBehaviour.StartSummonSequence: A double summon has occured! ignoring");
            return;
        }

        m_IsSummoning = true;
        m_WaitingForHero = true;
        if(mLoadingFX!=null) {
            Destroy(mLoadingFX);
        }
        if(mSummonObject1!=null) {
            Destroy(mSummonObject1);
            mSummonObject1 = null;
        }
        MenuModelLoader.Unload3DModel(m_HeroID);
        if(mSummonObject2!=null) {
            Destroy(mSummonObject2);
        }

        mLoadingFX = GameObject.Instantiate(m_LoadingFXPrefab);
        mLoadingFX.transform.parent = transform;
        mLoadingFX.transform.localPosition = Vector3.zero;
        mLoadingFX.transform.localRotation = Quaternion.identity;
        Core.Util.SetLayer(mLoadingFX, "character layer", true);

        // Linear search where the first match wins. With no match, mKeyIndex is left unchanged.
        for(int i = 0; i < m_KeyNames.Length; i++) {
            if(m_KeyNames[i] == summonData.prefabName) {
                mKeyIndex = i;
                break;
            }
        }
    }

    /// <summary>
    /// Resets mUIObject1 and creates an empty, inactive container at the portal origin as
    /// mSummonObject1. Returns the current character timer.
    /// </summary>
    public float SpawnItems(int[] itemIDs) {

        mUIObject1 = null;
        mSummonObject1 = new GameObject("SummonedItems");
        mSummonObject1.transform.parent = transform;
        mSummonObject1.transform.localPosition = Vector3.zero;
        mSummonObject1.transform.localRotation = Quaternion.identity;
        mSummonObject1.SetActive(false);


        return mCharacterTimer;
    }

    /// <summary>
    /// Removes FX and the model left by an earlier summon, records the hero's class ID and rarity,
    /// and builds the hero piece display when pieces were awarded. It then starts the asynchronous
    /// model load together with its timeout coroutine.
    /// </summary>
    public void SpawnHero(Character character, GameObject uiObject1, GameObject uiObject2, subMenu_SummonResult summonResultMenu, int heroPieceQuantity, menu_HeroSummoner heroSummoner) {

        if(mSummonFX != null) {
            Destroy(mSummonFX);
        }

        if(mHeroPieceFX != null) {
            Destroy(mHeroPieceFX);
        }

        if(mSummonObject1 != null) {
            Destroy(mSummonObject1);
            mSummonObject1 = null;
        }
        MenuModelLoader.Unload3DModel(m_HeroID);

        Debug.Log("SummonPortalBehaviour.SpawnHero: Starting asset load " + character.name);
        m_IsSummoning = true;
        m_WaitingForHero = true;
        m_HeroID = character.classID;
        m_Rarity = character.rarity;

        m_SummonIsHeroPieces = heroPieceQuantity > 0;
        if(m_SummonIsHeroPieces) {
            // For example, a quantity of 1 uses element 0, and a quantity larger than the array
            // uses the last element.
            int key = Mathf.Clamp(heroPieceQuantity - 1, 0, m_HeroPiecePrefabs.Length - 1);
            mSummonObject2 = GameObject.Instantiate(m_HeroPiecePrefabs[key]);
            mSummonObject2.transform.parent = this.transform;
            // Same offset as the character model: 3 units forward and 0.3 up.
            mSummonObject2.transform.localPosition = Vector3.forward * 3 + Vector3.up * 0.3f;
            mSummonObject2.transform.localRotation = Quaternion.identity;
            mSummonObject2.SetActive(false);

            // Each child piece flies to m_HeroPieceAnimationTarget on its own staggered Zinger,
            // starting at 1.0, 1.25, 1.5 seconds and so on. Each calls PerformHeroPieceIncrease
            // when it finishes and then destroys itself.
            float delay = 1.0f;
            foreach(Transform t in mSummonObject2.transform) {
                Zinger zinger = t.gameObject.AddComponent<Zinger>();
                zinger.m_OnComplete.AddListener(summonResultMenu.PerformHeroPieceIncrease);
                zinger.m_Target = m_HeroPieceAnimationTarget;
				zinger.m_AnimationDuration = 1.0f;
                zinger.m_EndScale = 0.2f;
                zinger.m_AnimateScale = true;
                // A random arc in [-1, 1] keeps the pieces from flying along the same path.
                zinger.m_AnimationArc = Random.Range(-1f, 1f);
                zinger.m_AnimationCurve = m_HeroPieceZingCurve;
                zinger.m_Delay = delay;
                zinger.m_DestroyOnComplete = true;
                delay += 0.25f;
            }

            // The hero's image sprite is cropped into its own texture and set as _HeroTex on every
            // mesh renderer of the pieces. This step is skipped when the sprite can't be loaded.
            string imageTag = GSCharacter.ByClassID(m_HeroID).image;
            Sprite heroSprite = DMBundleUtil.LoadAsset<Sprite>(imageTag);
            Texture heroTexture = SpriteAsTexture(heroSprite);
            if(heroTexture != null) {
                MeshRenderer[] renderers2 = mSummonObject2.GetComponentsInChildren<MeshRenderer>();
                foreach(MeshRenderer renderer in renderers2) {
                    // Reading renderer.material gives each renderer its own material instance, so
                    // the texture only affects these pieces.
                    renderer.material.SetTexture("_HeroTex", heroTexture);
                }
            }
        }

        mUIObject1 = uiObject1;
        mUIObject2 = uiObject2;

        // Instantiate character model
        MenuModelLoader.Load3DModel(m_HeroID, transform, Vector3.forward*3+Vector3.up*0.3f, Quaternion.Euler(0, -30, 0), m_MaxScale, GameObject.Find("Canvas").GetComponent<Canvas>().worldCamera, gameObject, OnModelLoaded, false);
        // Starts the timeout that runs SpawnShared anyway if loading stalls.
        StartCoroutine(WaitForTimeout(character, heroSummoner));
    }

    /// <summary>
    /// Polls once per frame using real time, so time scale doesn't stretch the wait. The spinner
    /// appears after GameUtil.LOADING_SPINNER_THRESHOLD_DURATION if it isn't already showing. After
    /// 8 seconds the coroutine stops waiting and runs SpawnShared without a model. The spinner is
    /// hidden whichever way the loop ends.
    /// </summary>
    IEnumerator WaitForTimeout(Character character, menu_HeroSummoner heroSummoner) {
        float loadStartTime = Time.realtimeSinceStartup;
        while(m_WaitingForHero) {
            // Summon assets aren't preloaded, it might take a while
            if(!heroSummoner.m_LoadingSpinner.gameObject.activeSelf &&
                Time.realtimeSinceStartup - loadStartTime > GameUtil.LOADING_SPINNER_THRESHOLD_DURATION) {
                heroSummoner.m_LoadingSpinner.ZoopEvent(true);
            }

            if(Time.realtimeSinceStartup - loadStartTime > 8) {
                Debug.LogWarning("SummonPortalBehaviour.WaitForTimeout: Timed out waiting for " + character.name);
                m_WaitingForHero = false;
                SpawnShared();
            }
            yield return null;
        }

        heroSummoner.m_LoadingSpinner.ZoopEvent(false);
        yield break;
    }

    /// <summary>
    /// If the timeout has already fired, the late model is destroyed so it can't appear over the
    /// running sequence. Otherwise the model is kept hidden and given a fixed pose and layer for
    /// ShowHero to reveal later.
    /// </summary>
    void OnModelLoaded(GameObject go) {
        if(!m_WaitingForHero) {
            Debug.LogWarning("SummonPortalBehaviour.OnModelLoaded: Finished asset load but it looks like we've timed out");
            Destroy(go);
            return;
        }

        Debug.Log("SummonPortalBehaviour.OnModelLoaded: Finished asset load.");
        m_WaitingForHero = false;

        if(go != null) {
            mSummonObject1 = go;
            mSummonObject1.SetActive( false );

            // Fixed pose relative to the portal, replacing the one passed to Load3DModel.
            go.transform.localScale = new Vector3( 0.92f, 0.92f, 0.92f );
            go.transform.localPosition = new Vector3( 0.19f, 0.3f, 0.94f );
            go.name = "SummonedHero";
            Core.Util.SetLayer(go, "character layer", true);

            // For hero piece summons the hero's particles are switched off and every renderer gets
            // m_Material, keeping its original main texture.
            if(m_SummonIsHeroPieces) {
                ParticleSystem[] particleSystems = mSummonObject1.GetComponentsInChildren<ParticleSystem>(true);
                foreach(ParticleSystem p in particleSystems) {
                    p.gameObject.SetActive(false);
                }

                Renderer[] renderers = mSummonObject1.GetComponentsInChildren<Renderer>();
                foreach(Renderer rend in renderers) {
                    Texture tex = rend.material.GetTexture("_MainTex");
                    rend.material = m_Material;
                    rend.material.mainTexture = tex;
                }
            }

            if(mCharacterTimer <= 0.0f) {
                mCharacterTimer = 0.1f;
            }
        }
        
        // Runs even when go is null, so the sequence continues without a hero model.
        SpawnShared();
    }

    /// <summary>
    /// Copies the sprite's pixels out of its source texture into a new texture sized to the
    /// sprite's rect. Returns null for a null sprite. GetPixels needs the source texture to be
    /// readable.
    /// </summary>
    Texture SpriteAsTexture (Sprite sprite)
    {
        if ( sprite == null) return null;
        Texture2D croppedTexture = new Texture2D( (int)sprite.rect.width, (int)sprite.rect.height );
        Color[] pixels =sprite.texture.GetPixels( 
            (int)sprite.textureRect.x, 
            (int)sprite.textureRect.y, 
            (int)sprite.textureRect.width, 
            (int)sprite.textureRect.height );
        croppedTexture.SetPixels( pixels );
        croppedTexture.Apply();
        return croppedTexture;
    }

    /// <summary>
    /// Starts the reveal. The character timer is set to m_SummonDuration and, for hero pieces, the
    /// piece timer 2 seconds later: 2.5 gives 4.5. It then triggers the portal's "hit" animation,
    /// spawns the FX for the rarity, replaces the key and plays audio. A pending skip is handled
    /// last.
    /// </summary>
    public void SpawnShared() {
        Debug.Log("SummonPortalBehaviour.SpawnShared: Starting summoning sequence");
        mIdleObject.SetActive(false);
        mCharacterTimer = m_SummonDuration;
        if(m_SummonIsHeroPieces) {
            mHeroPieceTimer = mCharacterTimer + 2.0f;
        }

        
        Animator portalAnim = mActiveObject.GetComponentInChildren<Animator>();
        if(portalAnim != null) {
            portalAnim.SetBool("hit", true);
        }

        // Returning here skips the key, the audio and the pending skip check. The timers set above
        // keep running.
        if(m_SummoningFXPrefab.Length == 0) {
            Debug.LogError(string.Format("SummonPortalBehaviour.SpawnShared: Empty SummoningFXPrefab array on {0}.", gameObject.name));
            return;
        }

        // For example, rarity 3 with five prefabs uses element 2.
        int index = Mathf.Clamp(m_Rarity - 1, 0, m_SummoningFXPrefab.Length - 1);
        var g = m_SummoningFXPrefab[index];
        if(g == null) {
            Debug.LogError(string.Format("SummonPortalBehaviour.SpawnShared: Null fx prefab. Check index {0} in SummoningFXPrefab array on {1}.", index, gameObject.name));
            return;
        }

        mSummonFX = GameObject.Instantiate(g);
        mSummonFX.transform.parent = this.transform;
        mSummonFX.transform.localPosition = Vector3.zero;
        mSummonFX.transform.localRotation = Quaternion.identity;
        Core.Util.SetLayer(mSummonFX, "character layer", true);

        // replace placeholder key 
        var keyGold = Core.Util.FindInTransformChildren(mSummonFX.transform, "keyGold_B");
        if(keyGold == null) {
            Debug.LogError(string.Format("SummoningPortalBehaviour.SpawnShared: Couldnt find child transform \"keyGold_B\" in fx {0}.", this.mSummonFX.gameObject.name));
        }
        // The key is replaced only when the placeholder exists and mKeyIndex is a valid index with
        // a non-null name.
        if(keyGold != null && mKeyIndex >= 0 && mKeyIndex < m_KeyNames.Length && m_KeyNames[mKeyIndex] != null) {
            GameObject keyObj = DMBundleUtil.LoadAsset<GameObject>(m_KeyNames[mKeyIndex]);
            if(keyObj != null) {
                // The loaded key takes the placeholder's parent, local pose, scale and name, so it
                // sits exactly where the placeholder was.
                Transform keyXfm = GameObject.Instantiate(keyObj).transform;
                keyXfm.parent = keyGold.parent;
                keyXfm.localPosition = keyGold.localPosition;
                keyXfm.localRotation = keyGold.localRotation;
                keyXfm.localScale = keyGold.localScale;
                keyXfm.name = keyGold.name;
                Destroy(keyGold.gameObject);
            }
            else {
                Debug.LogError("SummoningPortalBehaviour.SpawnShared: No 3D summon key found in bundles, with name: " + m_KeyNames[mKeyIndex]);
            }
        }
        else {
            Debug.LogError("SummonPortalBehaviour.SpawnShared: Couldn't spawn key");
        }


        // Audio
        if(m_Rarity >= GSRarity.Legendary) {
            Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_summoning_summon_legendary");
            Singleton<AudioManager>.Instance.PlaySoundAndForget("vo_summon_legendary");
        }
        else if(m_Rarity == GSRarity.Epic) {
            Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_summoning_summon_epic");
            Singleton<AudioManager>.Instance.PlaySoundAndForget("vo_summon_epic");
        }
        else if(m_Rarity == GSRarity.VeryRare) {
            Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_summoning_summon_epic");
            Singleton<AudioManager>.Instance.PlaySoundAndForget("vo_summon_very_rare");
        }
        else if(m_Rarity == GSRarity.Rare) {
            Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_summoning_summon");
            Singleton<AudioManager>.Instance.PlaySoundAndForget("vo_summon_rare");
        }
        else {
            Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_summoning_summon");
        }

        // Skip Sequence check
        if(m_SkipSequence) {
            m_SkipSequence = false;
            if(m_Rarity < GSRarity.Epic) {
                SkipSequenceInternal();
            }
        }
    }

    /// <summary>
    /// Shows the hero model and sets its get-buff animator bool. Returns early with a warning when
    /// no model exists.
    /// </summary>
    public void ShowHero() {
        if(mSummonObject1 == null) {
            Debug.LogWarning("SummonPortalBehaviour.ShowHero() Character is null");
            return;
        }

        mSummonObject1.SetActive(true);

        Animator portalAnim = mSummonObject1.GetComponentInChildren<Animator>();
        if(portalAnim != null) {
            portalAnim.SetBool(BattleChar.ANIMATOR_TRIGGER_GETBUFF, true);
        }
    }

    /// <summary>
    /// Passes the skip flag and whether this was a hero piece summon to the summoner menu's result
    /// screen.
    /// </summary>
    void ShowResultUI(bool skip) {
        menu_HeroSummoner heroSummonerMenu = VillageManager.TryGetMenu<menu_HeroSummoner>();
        heroSummonerMenu.ShowResults(skip, m_SummonIsHeroPieces);
    }

    /// <summary>
    /// Stops both timers and hides the UI objects and models. m_IsSummoning is left for Update to
    /// clear once loading has finished.
    /// </summary>
    public void HideModels() {
        mHeroPieceTimer = -1.0f;
        mCharacterTimer = -1.0f;
        if(mUIObject1) mUIObject1.SetActive(false);
        if(mUIObject2) mUIObject2.SetActive(false);
        if(mSummonObject2) mSummonObject2.SetActive(false);
        if(mSummonObject1) mSummonObject1.SetActive(false);
    }

    /// <summary>
    /// forceSkip skips at any rarity. Otherwise Epic and above can't be skipped, and a skip during
    /// loading is deferred to SpawnShared.
    /// </summary>
    public void SkipSequence(bool forceSkip=false) {
        if(forceSkip) {
            SkipSequenceInternal();
            return;
        }
        if(m_Rarity < GSRarity.Epic) {
            if(m_WaitingForHero) {
                m_SkipSequence = true;
            }
            else {
                SkipSequenceInternal();
            }
        }
    }

    /// <summary>
    /// Jumps straight to the end state. Hero piece summons show the piece prefab and the second UI
    /// object, other summons show the first UI object and the hero. It then opens the results in
    /// skip mode and destroys the summon and piece FX.
    /// </summary>
    void SkipSequenceInternal() {
        m_IsSummoning = false;
        mHeroPieceTimer = -1.0f;
        mCharacterTimer = -1.0f;
        if(m_SummonIsHeroPieces) {
            if(mUIObject1) mUIObject1.SetActive(false);
            if(mUIObject2) mUIObject2.SetActive(true);
            if(mSummonObject1) mSummonObject1.SetActive(false);
            if(mSummonObject2) mSummonObject2.SetActive(true);
        }
        else {
            if(mUIObject1) mUIObject1.SetActive(true);
            ShowHero();
        }

        ShowResultUI(true);
        if(mSummonFX != null) Destroy(mSummonFX);
        if(mHeroPieceFX != null) Destroy(mHeroPieceFX);
    }

    /// <summary>
    /// Spawns the tutorial FX into mSummonFX with no timers, key or audio.
    /// </summary>
    public void TutorialShowFx() {
        mSummonFX = GameObject.Instantiate(m_SummoningFXPrefabTutorial);
        mSummonFX.transform.parent = this.transform;
        mSummonFX.transform.localPosition = Vector3.zero;
        mSummonFX.transform.localRotation = Quaternion.identity;
        Core.Util.SetLayer(mSummonFX, "character layer", true);
    }

    void Update() {
        // After 0.05 seconds the idle sequence is switched for the active one.
        if(mCameraAnimationTimer > 0.0f) {
            mCameraAnimationTimer -= Time.deltaTime;
            if(mCameraAnimationTimer <= 0.0f) {
                mIdleObject.SetActive(false);
                mActiveObject.SetActive(true);
            }
        }

        // The hero is revealed once fewer than 0.5 seconds remain. The results open and the first
        // UI object appears when the timer falls below Core.Util.EPSILON.
        if(mCharacterTimer > 0.0f) {
            mCharacterTimer -= Time.deltaTime;
            if(mSummonObject1 != null) {
                if(!mSummonObject1.activeSelf && mCharacterTimer < 0.50f) {
                    ShowHero();
                }
            }
            if(mCharacterTimer < Core.Util.EPSILON) {
                ShowResultUI(false);
                if(mUIObject1 != null) {
                    if(!mUIObject1.activeSelf) mUIObject1.SetActive(true);
                }
            }
        }

        // At 0.5 seconds left this plays the explode sound and spawns the hero piece FX on the
        // "fx" layer. At zero the hero model and first UI object are switched for the piece prefab
        // and second UI object. With a 2.5 second duration this happens 2 seconds after the
        // results open.
        if(mHeroPieceTimer > 0.0f) {
            mHeroPieceTimer -= Time.deltaTime;
            if(mHeroPieceFX == null && mHeroPieceTimer < 0.5f) {
                Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_summoning_hero_explode");
                mHeroPieceFX = GameObject.Instantiate(m_HeroPieceFXPrefab);
                mHeroPieceFX.transform.parent = this.transform;
                mHeroPieceFX.transform.localPosition = Vector3.zero;
                mHeroPieceFX.transform.localRotation = Quaternion.identity;
                Core.Util.SetLayer(mHeroPieceFX, "fx", true);
            }
            if(mHeroPieceTimer <= 0.0f) {
                if(mUIObject1) mUIObject1.SetActive(false);
                if(mUIObject2) mUIObject2.SetActive(true);
                if(mSummonObject2) mSummonObject2.SetActive(true);
                if(mSummonObject1) mSummonObject1.SetActive(false);
            }
        }

        // The summon ends only once loading is over and both timers are below Core.Util.EPSILON.
        if(m_IsSummoning && !m_WaitingForHero) {
            if(mCharacterTimer < Core.Util.EPSILON && mHeroPieceTimer < Core.Util.EPSILON) {
                m_IsSummoning = false;
            }
        }
    }
}
