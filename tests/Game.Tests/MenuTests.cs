using UnityEngine;
using Xunit;

public class MenuTests
{
	/// <summary>
	/// The village's shop button opens a copy of MenuManager's shop, which stays hidden, and hides
	/// the village's bottom bar; the back button destroys the copy and brings the bar back.
	/// </summary>
	[Fact]
	public void AVillageMenuOpensFromItsButtonAsACopyAndTheBackButtonDestroysIt()
	{
		World.Village();
		VillageManager village = VillageManager.Instance;
		menu_Shop original = MenuManager.GetMenu<menu_Shop>(VillageManager.MenuType.Menu_Shop);
		village.ButtonShop();
		menu_Shop shop = village.GetMenu<menu_Shop>();
		Assert.True(village.IsMenuOpen(VillageManager.MenuType.Menu_Shop));
		Assert.NotSame(original, shop);
		Assert.False(original.gameObject.activeSelf);
		Assert.False(village.bottomUI.activeSelf);
		village.ButtonContextualBack();
		World.Until(() => false, 1);
		Assert.False(village.IsMenuOpen(VillageManager.MenuType.Menu_Shop));
		Assert.True(shop == null);
		Assert.True(village.bottomUI.activeSelf);
		// The bars are restored once per return home, so a bar hidden afterwards stays hidden.
		village.SetBottomVisible(false);
		World.Until(() => false, 2);
		Assert.False(village.bottomUI.activeSelf);
		village.SetBottomVisible(true);
	}
}
