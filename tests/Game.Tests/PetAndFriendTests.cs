using System.Collections.Generic;
using System.Linq;
using GameServer;
using Newtonsoft.Json.Linq;
using ServerObjects;
using UnityEngine;
using Xunit;

public class PetAndFriendTests
{
    static Pet AddPet(int petID, int itemID, int level, int unitID = 0, bool active = false)
    {
        JObject pet = new JObject { { "petID", petID }, { "itemID", itemID }, { "level", level }, { "unitID", unitID }, { "active", active } };
        Server.Record.pets[petID] = pet;
        PetManager.addPets(new[] { pet.ToObject<Pet>() }, "test");
        return BlitzHelper.currentUser.pets[petID];
    }

    static void RemovePets(params int[] petIDs)
    {
        foreach (int id in petIDs)
        {
            PetManager.RemovePet(id, "test");
            Server.Record.pets.Remove(id);
        }
    }

    [Fact]
    public void PetInfoEquipsThePetToTheHeroAndTakesItOff()
    {
        Character knight = Reply.Hero("hero_knight", 9601, 450);
        Pet cat = AddPet(9611, 601, 2);
        submenu_PetInfo info = Reply.Screen<submenu_PetInfo>();
        try
        {
            info.Setup(cat, knight);
            info.ButtonEquip();
            Assert.True(World.Until(() => cat.equippedTo == knight));
            Assert.Contains(cat, knight.GetAllEquippedPets());
            info.ButtonUnequip();
            Assert.True(World.Until(() => cat.equippedTo == null));
            Assert.Equal(0, (int)Server.Record.pets[9611]["unitID"]);
        }
        finally
        {
            Object.Destroy(info.gameObject);
            RemovePets(9611);
            UnitManager.removeUnit(9601, "test");
        }
    }

    [Fact]
    public void HeroInfoPetButtonMakesTheNextEquippedPetActive()
    {
        Character knight = Reply.Hero("hero_knight", 9602), rogue = Reply.Hero("hero_rogue", 9603);
        Pet cat = AddPet(9621, 601, 1, 9602, true), owl = AddPet(9622, 602, 1, 9602);
        Menu_HeroInfo menu = Reply.Screen<Menu_HeroInfo>();
        try
        {
            menu.Setup(rogue);
            menu.Setup(knight);
            Assert.Same(cat, knight.activePet);
            Assert.True(menu.GetComponentsInChildren<SpriteSwapper>(true).First(s => s.name == "m_PetRarityImage").gameObject.activeSelf);
            menu.GetComponentsInChildren<UnityEngine.UI.Button>(true).First(b => b.name == "m_PetButton").onClick.Invoke();
            Assert.Same(owl, knight.activePet);
            Assert.False(cat.active);
        }
        finally
        {
            Object.Destroy(menu.gameObject);
            RemovePets(9621, 9622);
            UnitManager.removeUnit(9602, "test");
            UnitManager.removeUnit(9603, "test");
        }
    }

    [Theory]
    [InlineData("level", "9631,9632,9633")]
    [InlineData("rarity", "9633,9631,9632")]
    [InlineData("active", "9632,9633,9631")]
    public void PetSortingOrdersByTheChosenRule(string rule, string order)
    {
        World.LogIn();
        List<Pet> pets = new List<Pet> { AddPet(9631, 601, 9), AddPet(9632, 601, 5, 0, true), AddPet(9633, 602, 2) };
        RemovePets(9631, 9632, 9633);
        pets.Sort(rule == "level" ? PetSorting.CompareByLevel : rule == "rarity" ? (System.Comparison<Pet>)PetSorting.CompareByRarity : PetSorting.CompareByActive);
        Assert.Equal(order, string.Join(",", pets.Select(p => p.petID)));
    }

    [Fact]
    public void PetDBGivesCostsAndAttributesFromItsTable()
    {
        World.LogIn();
        Assert.Equal(60, DB.PetDB.GetPetUpgradeCost(1, 3));
        Assert.Equal(24, DB.PetDB.GetPetUnequipCost(1, 3));
        Assert.Equal(new[] { 11, 10, 10 }, DB.PetDB.GetPetAttributes(new[] { 11, 10, 99, 10 }).Select(a => a.ID));
    }

    [Fact]
    public void HeroFriendsListsFriendsByFriendshipLevel()
    {
        World.LogIn();
        LocalUser user = BlitzHelper.currentUser;
        Dictionary<int, Character> owned = user.units;
        Dictionary<int, Dictionary<int, int>> friendships = user.classFriendships;
        user.units = new Dictionary<int, Character>();
        user.classFriendships = new Dictionary<int, Dictionary<int, int>>();
        Character knight = Reply.Hero("hero_knight", 9641);
        Reply.Hero("hero_druid", 9642);
        Reply.Hero("hero_rogue", 9643);
        menu_HeroFriends menu = Reply.Screen<menu_HeroFriends>();
        try
        {
            user.AddFriendShip(new List<FriendshipObj> { new FriendshipObj { classID1 = 1, classID2 = 2, exp = 100 } });
            menu.Setup(knight);
            Assert.Equal(2, menu.friendList.GetCount());
            Assert.Equal(new[] { 1, 0 }, Enumerable.Range(0, 2).Select(i => menu.friendList.GetItem(i).GetComponent<listItem_Friend>().FriendLvl));
        }
        finally
        {
            foreach (GenericPopup story in PopupManager.Instance().GetComponentsInChildren<GenericPopup>())
                story.m_RightButton.onClick.Invoke();
            user.classFriendships = friendships;
            Object.Destroy(menu.gameObject);
            user.units = owned;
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
        user.AddFriendShip(new List<FriendshipObj> { new FriendshipObj { classID1 = class1, classID2 = class2, exp = exp } });
        try { Assert.Equal(level, user.GetFriendshipLevel(class1, class2)); }
        finally { user.classFriendships = friendships; }
    }
}
