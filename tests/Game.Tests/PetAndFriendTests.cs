/*
 * Tests pets and hero friendships against the test server's record and the client's user. AddPet
 * writes a pet both into Server.Record.pets and, through PetManager.addPets, into the client, and
 * returns the client's Pet; RemovePets undoes both. Each test clears its pets, units and
 * friendships in finally, so later tests see the player as it was. The menu tests open a hero
 * through HeroTests.OpenHero, drive its tabs by invoking button clicks, and wait with World.Until
 * for changes that only arrive after the server answers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using GameServer;
using Newtonsoft.Json.Linq;
using ServerObjects;
using UnityEngine;
using Xunit;

public class PetAndFriendTests
{
    /// <summary>
    /// A unitID of 0 leaves the pet unequipped; the returned object is the one the client keeps in
    /// currentUser.pets, so tests can compare it by reference with what menus and heroes hold.
    /// </summary>
    static Pet AddPet(int petID, int itemID, int level, int unitID = 0, bool active = false)
    {
        JObject pet = new JObject { { "petID", petID }, { "itemID", itemID }, { "level", level }, { "unitID", unitID }, { "active", active } };
        Server.Record.pets[petID] = pet;
        PetManager.addPets(new[] { pet.ToObject<Pet>() }, "test");
        return BlitzHelper.currentUser.pets[petID];
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    static WeakReference DropACharacter(string id)
    {
        return new WeakReference(Character.FromCharacter(GSCharacter.ByID(id)));
    }

    /// <summary>A character follows the pet updates, yet once the game drops it, it is collected.</summary>
    [Fact]
    public void ACharacterThatIsDroppedIsCollected()
    {
        World.LogIn();
        WeakReference character = DropACharacter("hero_knight");
        // Collects, runs finalizers and collects again, so objects released by finalizers are
        // reclaimed too before IsAlive is checked.
        GC.Collect();
        GC.WaitForPendingFinalizers();
        GC.Collect();
        Assert.False(character.IsAlive);
    }

    static void RemovePets(params int[] petIDs)
    {
        foreach (int id in petIDs)
        {
            PetManager.RemovePet(id, "test");
            Server.Record.pets.Remove(id);
        }
    }

    /// <summary>The hero's pets tab, where a tapped pet's info equips it to the hero and takes it off; the pet bar's tap shows that info on the profile tab.</summary>
    [Fact]
    public void PetInfoFromThePetsTabEquipsThePetToTheHeroAndTakesItOff()
    {
        // The pet starts unequipped and inactive, so it is the equip from the info panel that
        // links it to the knight.
        Character knight = Reply.Hero("hero_knight", 9601, 450);
        Pet cat = AddPet(9611, 601, 2);
        try
        {
            menu_HeroCollections menu = HeroTests.OpenHero(knight);
            menu.SetMenuState((int)menu_HeroCollections.MenuState.PETS);
            submenu_PetInfo info = menu.GetComponentInChildren<submenu_Pets>().petInfo;
            Assert.False(info.gameObject.activeSelf);
            // Single fails the test if the cat appears in no row or in more than one.
            menu.GetComponentsInChildren<listItem_CollectionPet>().Single(r => r.pet == cat).GetComponentInChildren<UnityEngine.UI.Button>().onClick.Invoke();
            Assert.True(info.gameObject.activeInHierarchy);
            info.ButtonEquip();
            // The equip completes only after the server's answer, hence the wait.
            Assert.True(World.Until(() => cat.equippedTo == knight));
            Assert.Contains(cat, knight.GetAllEquippedPets());
            menu.ClosePetInfo();
            submenu_PetPreview bar = null;
            // The pet bar's entry for the cat is built after the equip, so the test waits for it
            // instead of looking it up once.
            Assert.True(World.Until(() => (bar = menu.GetComponentsInChildren<submenu_PetPreview>().FirstOrDefault(p => p.pet == cat)) != null));
            bar.GetComponentInChildren<UnityEngine.UI.Button>().onClick.Invoke();
            Assert.True(info.gameObject.activeInHierarchy);
            // Tapping the bar opens the info over the profile tab, so the pets tab itself is
            // hidden while the info shows.
            Assert.False(menu.GetComponentInChildren<submenu_Pets>(true).gameObject.activeSelf);
            info.ButtonUnequip();
            Assert.True(World.Until(() => cat.equippedTo == null));
            // The server record's unitID going back to 0 shows that the unequip reached the server
            // and not just the client.
            Assert.Equal(0, (int)Server.Record.pets[9611]["unitID"]);
        }
        finally
        {
            // Leaves the hero menu before its pets and unit are removed from under it.
            HeroTests.Back();
            RemovePets(9611);
            UnitManager.removeUnit(9601, "test");
        }
    }

    /// <summary>The pets tab's sell button: a pet tapped while picking is sold to the server and leaves the tab; each refill of the tab leaves only its own rows' views.</summary>
    [Fact]
    public void APetPickedInThePetsTabIsSold()
    {
        Character knight = Reply.Hero("hero_knight", 9604);
        Pet cat = AddPet(9615, 601, 2), owl = AddPet(9616, 602, 1);
        try
        {
            menu_HeroCollections menu = HeroTests.OpenHero(knight);
            menu.SetMenuState((int)menu_HeroCollections.MenuState.PETS);
            submenu_Pets pets = menu.GetComponentInChildren<submenu_Pets>();
            int logged = KHD.FlurryAnalytics.Instance.LoggedEvents.Count;
            // The first press starts picking, the tap picks the cat, and the second press sells
            // whatever was picked.
            pets.ButtonMassSell();
            menu.GetComponentsInChildren<listItem_CollectionPet>().Single(r => r.pet == cat).GetComponentInChildren<UnityEngine.UI.Button>().onClick.Invoke();
            pets.ButtonMassSell();
            Assert.True(World.Until(() => !BlitzHelper.currentUser.pets.ContainsKey(9615)));
            // The sale is tracked as a sale, with the pet's price.
            Assert.Contains(KHD.FlurryAnalytics.Instance.LoggedEvents.Skip(logged), e => e.Key == "pet_sold" && e.Value["coin_value"] == cat.sellPrice.ToString());
            Assert.False(Server.Record.pets.ContainsKey(9615));
            Assert.True(World.Until(() => menu.GetComponentsInChildren<listItem_CollectionPet>().All(r => r.pet != cat)));
            Assert.Contains(owl, menu.GetComponentsInChildren<listItem_CollectionPet>().Select(r => r.pet));
            // Back to the tab refills the list once more; the views of the earlier fills are gone a frame later.
            menu.SetMenuState((int)menu_HeroCollections.MenuState.PROFILE);
            menu.SetMenuState((int)menu_HeroCollections.MenuState.PETS);
            World.Until(() => false, 1);
            ScrollBox2 box = pets.GetComponentInChildren<ScrollBox2>();
            // After the refill the box holds one entry per pet the player owns, and its content
            // holds exactly that many row views, inactive ones included, so no rows from earlier
            // fills remain.
            Assert.Equal(BlitzHelper.currentUser.pets.Count, box.GetCount());
            Assert.Equal(box.GetCount(), box.scrollRect.content.GetComponentsInChildren<listItem_CollectionPet>(true).Length);
        }
        finally
        {
            HeroTests.Back();
            RemovePets(9615, 9616);
            UnitManager.removeUnit(9604, "test");
        }
    }

    /// <summary>The village's profile button lists the player's heroes from the server; a hero's row opens its info, whose pet button makes the next equipped pet active.</summary>
    [Fact]
    public void TheProfilesHeroOpensItsInfoWhosePetButtonMakesTheNextPetActive()
    {
        World.Village();
        VillageManager village = VillageManager.Instance;
        Character knight = Reply.Hero("hero_knight", 9602);
        // The profile lists heroes from the server's record, so the knight is written there as
        // well as into the client.
        Server.Record.units[9602] = JObject.FromObject(new Unit(9602, knight.classID, 1, 0, 1, "", null));
        // The cat is equipped to the knight and active, while the owl is equipped but inactive;
        // the pet button is expected to move the active flag from the cat to the owl.
        Pet cat = AddPet(9621, 601, 1, 9602, true), owl = AddPet(9622, 602, 1, 9602);
        try
        {
            village.m_villageMain.Button_ShowPlayerProfile();
            Assert.True(World.Until(() => village.IsMenuOpen(VillageManager.MenuType.Menu_PlayerProfile)));
            village.GetMenu<menu_PlayerProfile>().GetComponentInChildren<listItem_PlayerProfileCharacter>().GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Assert.True(village.IsMenuOpen(VillageManager.MenuType.Menu_HeroInfo));
            Menu_HeroInfo info = village.GetMenu<Menu_HeroInfo>();
            // The name label is matched with StartsWith against the upper-cased localized name, so
            // any text after the name is ignored.
            Assert.StartsWith(knight.localizedDisplayName.ToUpper(), info.GetComponentsInChildren<UnityEngine.UI.Text>(true).First(t => t.name == "m_HeroNameText").text);
            Assert.Same(cat, knight.activePet);
            info.GetComponentsInChildren<UnityEngine.UI.Button>(true).First(b => b.name == "m_PetButton").onClick.Invoke();
            Assert.Same(owl, knight.activePet);
            Assert.False(cat.active);
        }
        finally
        {
            HeroTests.Back();
            RemovePets(9621, 9622);
            Server.Record.units.Remove(9602);
            UnitManager.removeUnit(9602, "test");
        }
    }

    [Theory]
    [InlineData("level", "9631,9632,9633")]
    [InlineData("rarity", "9633,9631,9632")]
    [InlineData("active", "9632,9633,9631")]
    public void PetSortingOrdersByTheChosenRule(string rule, string order)
    {
        World.LogIn();
        // The pets are removed again at once: the Pet objects stay in the list only to be sorted,
        // so the player's collection is restored before any assert can fail. Their levels are 9, 5
        // and 2, only 9632 is active, and only 9633 uses item 602.
        List<Pet> pets = new List<Pet> { AddPet(9631, 601, 9), AddPet(9632, 601, 5, 0, true), AddPet(9633, 602, 2) };
        RemovePets(9631, 9632, 9633);
        // The cast gives the conditional expression a delegate type for its method-group branches.
        pets.Sort(rule == "level" ? PetSorting.CompareByLevel : rule == "rarity" ? (System.Comparison<Pet>)PetSorting.CompareByRarity : PetSorting.CompareByActive);
        Assert.Equal(order, string.Join(",", pets.Select(p => p.petID)));
    }

    /// <summary>The hero's friends tab lists its friends by friendship level.</summary>
    [Fact]
    public void HeroFriendsTabListsFriendsByFriendshipLevel()
    {
        World.LogIn();
        LocalUser user = BlitzHelper.currentUser;
        // The player's friendships are set aside and replaced with an empty map, so the only
        // friendship is the one added below; the finally puts the originals back.
        Dictionary<int, Dictionary<int, int>> friendships = user.classFriendships;
        user.classFriendships = new Dictionary<int, Dictionary<int, int>>();
        Character knight = Reply.Hero("hero_knight", 9641);
        Reply.Hero("hero_druid", 9642);
        Reply.Hero("hero_rogue", 9643);
        try
        {
            // Only classes 1 and 2 are made friends, with 100 exp.
            user.AddFriendShip(new List<FriendshipObj> { new FriendshipObj { classID1 = 1, classID2 = 2, exp = 100 } });
            menu_HeroCollections menu = HeroTests.OpenHero(knight);
            menu.SetMenuState((int)menu_HeroCollections.MenuState.FRIENDS);
            menu_HeroFriends friends = menu.GetComponentInChildren<menu_HeroFriends>();
            Assert.Equal(2, friends.friendList.GetCount());
            // The two listed heroes are expected in order of friendship level, 1 first and then 0.
            Assert.Equal(new[] { 1, 0 }, Enumerable.Range(0, 2).Select(i => friends.friendList.GetItem(i).GetComponent<listItem_Friend>().FriendLvl));
        }
        finally
        {
            // Dismisses any popups left open by pressing their right button before leaving the
            // hero.
            foreach (GenericPopup story in PopupManager.Instance().GetComponentsInChildren<GenericPopup>())
                story.m_RightButton.onClick.Invoke();
            HeroTests.Back();
            user.classFriendships = friendships;
            foreach (int id in new[] { 9641, 9642, 9643 })
                UnitManager.removeUnit(id, "test");
        }
    }

    [Theory]
    [InlineData(1, 2, 0, 0)]
    [InlineData(1, 2, 50, 1)]
    [InlineData(2, 1, 250, 2)]
    public void FriendshipLevelAddsBaseFriendshipBothWays(int class1, int class2, int exp, int level)
    {
        World.LogIn();
        LocalUser user = BlitzHelper.currentUser;
        Dictionary<int, Dictionary<int, int>> friendships = user.classFriendships;
        user.classFriendships = new Dictionary<int, Dictionary<int, int>>();
        // With exp 0, 50 and 250 the expected levels are 0, 1 and 2; the last case stores and
        // queries the pair with the higher class first.
        user.AddFriendShip(new List<FriendshipObj> { new FriendshipObj { classID1 = class1, classID2 = class2, exp = exp } });
        try { Assert.Equal(level, user.GetFriendshipLevel(class1, class2)); }
        finally { user.classFriendships = friendships; }
    }
}
