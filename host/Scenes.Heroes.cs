// The hero and summoning screens' content that the code indexes or finds under them: sprite and
// material arrays, the parts a screen reaches through another (a child Image, a parent row), and
// the list-item prefabs those screens fill their lists from.
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static partial void RegisterHeroScreens()
    {
        // The rank-up presentation that the profile plays once the server has ranked the hero up.
        Engine.RegisterPrefab("VillageAnims/RankupAnim", g => g.AddComponent<RankupCameraController>());
        // A summon key on the summoning stone: its key is drawn in colour while owned, in greyscale when not.
        // A card on the tiered gacha's table.
        Engine.RegisterPrefab("UI/ListItems/ListItem_Card", g => g.AddComponent<listItem_Card>());
        Engine.RegisterPrefab("UI/ListItems/ExpandListItem_SummonKey", g => Set(g.AddComponent<expandListItem_SummonKey>(), "m_GreyscaleStateMaterials", new[] { new Material { name = "KeyOwned" }, new Material { name = "KeyGreyscale" } }));
        // A summoning effect holds the placeholder key that the portal swaps for the summon key's model.
        for (int i = 1; i <= 5; i++)
            Engine.RegisterPrefab("SummonFX/Rarity" + i, g => Part("keyGold_B", g.transform));
        // A shop row: its price sits in a cost panel, which a tiered gacha's row hides; its banners are images.
        foreach (string shopRow in new[] { "UI/listItems/listItem_Shop", "UI/listItems/listItem_ShopPack" })
            Engine.RegisterPrefab(shopRow, g =>
            {
                listItem_Shop row = g.AddComponent<listItem_Shop>();
                Set(row, "txtCost", Ui<Text>("TxtCost", Part("Cost", g.transform)));
                // A store event's bonus and timer banners take the event's colours; the bonus banner starts hidden, shown only for an event item.
                GameObject bonus = Ui<Image>("BonusBanner", g.transform).gameObject;
                bonus.SetActive(false);
                Set(row, "bonusBanner", bonus);
                Set(row, "timeBanner", Ui<Image>("TimeBanner", g.transform).gameObject);
            });
        // A row of the pets tab (its new-pet alert below it), and a hero row of a player's profile (the row is its button).
        Engine.RegisterPrefab(ResourcePaths.LISTITEM_COLLECTIONPET_RESOURCES_PATH, g => { g.AddComponent<listItem_CollectionPet>(); Ui<NotificationHandler>("Alert", g.transform); });
        Engine.RegisterPrefab(ResourcePaths.LISTITEM_PLAYERPROFILECHARACTER_RESOURCES_PATH, g => { g.AddComponent<Button>(); g.AddComponent<listItem_PlayerProfileCharacter>(); });
        // A hero grid row: one badge sprite per hero state; the key icons and rank bar sit in rows of their own.
        Engine.RegisterPrefab(ResourcePaths.LISTITEM_CHARACTER_RESOURCES_PATH, g =>
        {
            listItem_Character row = g.AddComponent<listItem_Character>();
            row.m_NotificationFlagImages = HeroSprites("HeroState", 7);
            row.m_ObtainFromKey = Ui<SpriteSwapper>("Key", Part("Keys", g.transform)).gameObject;
            row.rankProgressBar = Ui<ProgressBarBehaviour>("RankBar", Part("Rank", g.transform));
            row.m_LimitedTimeTimer = Ui<Text>("Timer", Part("Limited", g.transform));
        });
    }

    /// <summary>The village canvas's raycaster, the village's camera, its effects (one per VillageEffects.EffectType) and the summoner's key with its alert.</summary>
    static void HeroVillageContent(VillageManager village)
    {
        village.gameObject.AddComponent<GraphicRaycaster>();
        GameObject camera = new GameObject("Main Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        // The village UI's canvas, drawn by the UI camera (the summoning portal shows its hero with it).
        New<Canvas>("Canvas", village.transform).worldCamera = New<Camera>("UICamera", village.transform);
        VillageEffects effects = New<VillageEffects>("VillageEffects", village.transform);
        effects.m_effectsList = new System.Collections.Generic.List<GameObject>();
        foreach (string fx in System.Enum.GetNames(typeof(VillageEffects.EffectType)))
            effects.m_effectsList.Add(Prefab("VillageFX/" + fx));
        // The key's notifier is not in the scene: VillageManager adds it to the MotherKey once it finds one.
        Engine.LeaveEmpty(village, "m_SummonAlertKey");
        new GameObject("Alert").transform.SetParent(New<MotherKey>("MotherKey", village.transform).transform, false);
    }

    /// <summary>What the hero menus that MenuManager holds index or reach through their parts.</summary>
    static void HeroMenuContent(GameMenu menu)
    {
        Transform t = menu.transform;
        if (menu is menu_HeroGrid)
        {
            // The grid's viewport is tall enough to show every hero's row at once.
            ScrollBox2 box = Ui<ScrollBox2>("ScrollBox", t);
            ((RectTransform)box.transform).sizeDelta = new Vector2(500f, 5000f);
            Set(menu, "m_ScrollBox", box);
            // The new-heroes window lists a row (portrait and name) per hero of a character event.
            SubMenu_NewHeroes newHeroes = Ui<SubMenu_NewHeroes>("NewHeroWindow", t);
            Transform hero = Part("Hero", newHeroes.transform);
            Ui<Image>("Portrait", hero).gameObject.AddComponent<SpriteSwapper>();
            Ui<Text>("Name", hero);
            Set(newHeroes, "m_HeroTemplate", hero.gameObject);
            Set(newHeroes, "m_HeroList", Part("HeroList", newHeroes.transform));
            Set(menu, "m_NewHeroWindow", newHeroes);
        }
        if (menu is Menu_TieredGacha)
            Set(menu, "m_CardObject", Prefab("UI/ListItems/ListItem_Card"));
        if (menu is menu_HeroSummoner)
        {
            // The portal stands in the scene beside the menus (it hides itself once started; the summoner shows it):
            // one summoning effect per rarity, and hero pieces as one, two or three pieces.
            SummonPortalBehaviour portal = New<SummonPortalBehaviour>("SummonPortal");
            for (int i = 0; i < portal.m_SummoningFXPrefab.Length; i++)
                portal.m_SummoningFXPrefab[i] = Prefab("SummonFX/Rarity" + (i + 1));
            portal.m_HeroPiecePrefabs = new GameObject[3];
            for (int i = 0; i < portal.m_HeroPiecePrefabs.Length; i++)
                portal.m_HeroPiecePrefabs[i] = Prefab("SummonFX/HeroPieces" + (i + 1));
            portal.m_KeyNames = new[] { "Portal_Bronze" };
            Set(menu, "m_SummonPortal", portal);
            // The result's new-hero banner and its text are spine animations.
            subMenu_SummonResult result = Ui<subMenu_SummonResult>("SummonResult", t);
            Set(result, "m_NewBanner", Ui<Spine.Unity.SkeletonAnimation>("NewBanner", result.transform).gameObject);
            result.m_NewHeroTextAnimationParent = Ui<Spine.Unity.SkeletonAnimation>("NewHeroText", result.transform).gameObject;
            // Its three skill boxes, each with the skill's effect tooltips that a tap on the box shows.
            SummonerSkillBox[] boxes = new SummonerSkillBox[3];
            ContextualTooltip[] tooltips = new ContextualTooltip[boxes.Length];
            for (int i = 0; i < boxes.Length; i++)
            {
                boxes[i] = Ui<SummonerSkillBox>("SkillBox" + i, result.transform);
                Set(boxes[i], "m_SkillImage", Ui<Image>("SkillImage", boxes[i].transform).gameObject.AddComponent<SpriteSwapper>());
                tooltips[i] = boxes[i].gameObject.AddComponent<ContextualTooltip>();
                SkillTooltips(boxes[i].gameObject, tooltips[i]);
            }
            Set(result, "m_SkillBoxes", boxes);
            Set(result, "m_ContextualTooltips", tooltips);
            Set(menu, "m_ResultMenu", result);
            // The out-of-keys panel and its buy button; the summoner hands it itself when it opens.
            submenu_SummonOutOfKeys outOfKeys = Ui<submenu_SummonOutOfKeys>("OutOfKeys", t);
            outOfKeys.gameObject.SetActive(false);
            Engine.LeaveEmpty(outOfKeys, "m_Summoner");
            Set(outOfKeys, "buttBuyKey", Ui<Button>("ButtBuyKey", outOfKeys.transform).gameObject);
            Set(menu, "m_OutOfKeysMenu", outOfKeys);
        }
        if (menu is Menu_Resupply)
        {
            // The buy and shop buttons each sit in a panel that Setup shows or hides.
            Set(menu, "buttBuy", Ui<Button>("ButtBuy", Part("BuyPanel", t)));
            Set(menu, "buttGoShop", Ui<Button>("ButtGoShop", Part("ShopPanel", t)));
        }
        menu_HeroCollections heroes = menu as menu_HeroCollections;
        if (heroes == null)
            return;
        // The profile sits on a canvas drawn by the UI camera, which places the hero's model.
        heroes.gameObject.AddComponent<Canvas>().worldCamera = New<Camera>("UICamera", t);
        heroes.m_SpriteRarities = new System.Collections.Generic.List<Sprite>(HeroSprites("Rarity", 6));
        heroes.m_ButtonRankup = Ui<Button>("ButtonRankup", t);
        heroes.m_ButtonRankup.gameObject.AddComponent<UIDesaturater>();
        Ui<Image>("Icon", heroes.m_ButtonRankup.transform);
        Image fxExpReady = Ui<Image>("FxExpReady", t);
        fxExpReady.gameObject.AddComponent<UIDesaturater>();
        Set(heroes, "m_fxExpReady", fxExpReady);
        listItem_HeroPiece piece = Ui<listItem_HeroPiece>("HeroPiece", t);
        piece.m_IdleFX = Ui<Spine.Unity.SkeletonGraphic>("IdleFX", piece.transform).gameObject;
        Set(heroes, "m_HeroPiece", piece);
        submenu_HeroCollectionBottomBar bar = Ui<submenu_HeroCollectionBottomBar>("BottomBar", t);
        submenu_PetPreview[] previews = new submenu_PetPreview[3];
        for (int i = 0; i < previews.Length; i++)
            previews[i] = Ui<submenu_PetPreview>("PetPreview" + i, bar.transform);
        Set(bar, "m_PetPreviews", previews);
        Set(heroes, "m_BottomBar", bar);
        subMenu_HeroSkills skills = Ui<subMenu_HeroSkills>("Skills", t);
        listItem_Skill[] skillItems = new listItem_Skill[4];
        for (int i = 0; i < skillItems.Length; i++)
            skillItems[i] = Ui<listItem_Skill>("Skill" + i, skills.transform);
        Set(skills, "m_SkillListItems", skillItems);
        Set(heroes, "m_submenu_Skills", skills);
        // The pets tab's list (its rows from their prefab), and the pet info beside the tabs: the pet bar opens it on the profile tab.
        submenu_Pets pets = Ui<submenu_Pets>("Pets", t);
        ScrollBox2 petList = Ui<ScrollBox2>("ScrollBox", pets.transform);
        ((RectTransform)petList.transform).sizeDelta = new Vector2(500f, 5000f);
        Set(pets, "m_ScrollBox", petList);
        pets.petInfo = Ui<submenu_PetInfo>("PetInfo", t);
        pets.petInfo.gameObject.SetActive(false);
        Set(heroes, "m_submenu_Pets", pets);
        // One tab per state from PROFILE on.
        menu_HeroCollections.HeroCollectionTab[] tabs = new menu_HeroCollections.HeroCollectionTab[5];
        for (int i = 0; i < tabs.Length; i++)
        {
            Button button = Ui<Button>("Tab" + (i + 1), t);
            tabs[i] = new menu_HeroCollections.HeroCollectionTab { m_Button = button, m_Name = ((menu_HeroCollections.MenuState)(i + 1)).ToString(), m_Icon = Ui<Image>("Icon", button.transform),
                m_BG = Ui<Image>("BG", button.transform), m_Txt = Ui<Text>("Text", button.transform), m_Canvas = button.gameObject.AddComponent<Canvas>() };
        }
        Set(heroes, "m_Tabs", tabs);
    }

    static Sprite[] HeroSprites(string name, int count)
    {
        Sprite[] sprites = new Sprite[count];
        for (int i = 0; i < count; i++)
            sprites[i] = new Sprite { name = name + i };
        return sprites;
    }
}
