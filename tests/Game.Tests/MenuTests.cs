using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class MenuTests
{
	/// <summary>A village menu that notes the lifecycle calls MenuManager and VillageManager make on it.</summary>
	class NotingMenu : GameMenu
	{
		public static readonly List<string> calls = new List<string>();
		public bool destroyOnClose;
		public override void Initialize() { calls.Add("Initialize"); }
		public override void OnEnterVillage() { calls.Add("OnEnterVillage"); }
		public override bool DestroyOnClose() { return destroyOnClose; }
		public override void OpenMenu() { calls.Add("OpenMenu"); base.OpenMenu(); }
		public override void OnMenuClose() { calls.Add("OnMenuClose shown=" + gameObject.activeSelf); }
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void MenuRunsItsLifecycleInOrderAndIsHiddenOrDestroyedOnClose(bool destroyOnClose)
	{
		World.Village();
		VillageManager village = VillageManager.Instance;
		const VillageManager.MenuType type = VillageManager.MenuType.Menu_EventXP;
		GameObject child = new GameObject(type.ToString(), typeof(RectTransform));
		child.SetActive(false);
		child.transform.SetParent(MenuManager.Get().transform, false);
		NotingMenu original = child.AddComponent<NotingMenu>();
		original.destroyOnClose = destroyOnClose;
		NotingMenu.calls.Clear();
		try
		{
			MenuManager.Get().Initialize();
			Assert.Equal(destroyOnClose ? new[] { "OnEnterVillage" } : new[] { "Initialize", "OnEnterVillage" }, NotingMenu.calls);

			NotingMenu.calls.Clear();
			NotingMenu opened = village.OpenMenu<NotingMenu>(type);
			Assert.True(village.IsMenuOpen(type));
			Assert.Equal(destroyOnClose, opened != original);
			village.CloseMenu(type);
			World.Until(() => false, 2);
			Assert.Equal(new[] { "OpenMenu", "OnMenuClose shown=True" }, NotingMenu.calls);
			Assert.False(village.IsMenuOpen(type));
			Assert.Equal(destroyOnClose, opened == null);
			Assert.False(original.gameObject.activeSelf);
		}
		finally
		{
			Object.Destroy(child);
			World.Until(() => false, 1);
			MenuManager.Get().Initialize();
		}
	}

	[Fact]
	public void ScrollBoxFillsTheHeroListItemsFromTheirData()
	{
		menu_Map map = MapTests.OpenMap();
		try
		{
			map.ButtonOpenHeroPicker();
			MapHeroPanel[] items = map.heroPicker.GetComponentsInChildren<MapHeroPanel>().Where(p => p.GetCharacter() != null).ToArray();
			Assert.NotEmpty(items);
			foreach (MapHeroPanel item in items)
			{
				Character hero = BlitzHelper.currentUser.units[item.GetCharacter().unitID];
				Assert.Same(hero, item.GetCharacter());
				Assert.Equal(Mathf.RoundToInt(hero.displayPower).ToString(), item.m_HeroPower.text);
			}
		}
		finally
		{
			MapTests.Restore();
			VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_Map);
		}
	}
}
