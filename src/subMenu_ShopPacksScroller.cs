/*
 * Shows up to three store packs in a carousel that slides one panel at a time, with one selection
 * dot per panel. Setup fills panels and dots from the given store items, or from a fixed fallback
 * list when none are given. Update, swipe events and ShiftTargetPanel all move the shared
 * selectedIndex, and the isSliding flag blocks a new slide until the current tween ends. The ID of
 * the shown pack is saved under "lastSeenStorePanelId", so the next Setup can avoid leading with
 * the same pack.
 */
using System;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class subMenu_ShopPacksScroller : MonoBehaviour
{
	[SerializeField]
	private listItem_Shop[] shopItemPanels;

	[SerializeField]
	private Image[] selectionDots;

	private int selectedIndex;

	private const float panelSlideEndPosX = 562f;

	private const float slideTime = 0.3f;

	/// <summary>
	/// Fallback store item IDs. Setup loads these when it gets no items, and fills panel i for
	/// entry i.
	/// </summary>
	private int[] defaultStoreObjIds = new int[]
	{
		90201,
		90304,
		90202
	};

	private const float autoSlideTimeMax = 6f;

	/// <summary>
	/// Seconds since the last slide. ShiftTargetPanel resets it, so a manual swipe restarts the
	/// six-second countdown.
	/// </summary>
	private float autoSlideTime;

	private bool isSliding;

	/// <summary>
	/// Set when a drag begins and cleared after it ends, so ItemSelected ignores taps that are part
	/// of a swipe.
	/// </summary>
	private bool isSwiping;

	/// <summary>
	/// Count of panels actually filled. It bounds the wrap-around in ShiftTargetPanel.
	/// </summary>
	private int itemCount;

	public float yAxisCentering;

	public void Setup(GSStoreItems[] soArr)
	{
		itemCount = 0;
		foreach (Image image in this.selectionDots)
		{
			image.gameObject.SetActive(false);
		}
		// A null or empty array uses the fallback packs.
		if (soArr == null || soArr.Length == 0)
		{
			Debug.Log("Missing store items or the user bought all the deals");
			for (int i = 0; i < this.defaultStoreObjIds.Length; i++)
			{
				GSStoreItems storeItem = DB.StoreDB.GetStoreItem(this.defaultStoreObjIds[i]);
				if (!(storeItem == null))
				{
					if (storeItem.frontImage != null)
					{
						Debug.Log(string.Concat(new object[]
						{
							"StoreObject Array item order = ",
							storeItem.order,
							" title ",
							storeItem.localizedDisplayName
						}));
						BlitzPlayerPrefs.SetInt("lastSeenStorePanelId", storeItem.ID);
						this.itemCount++;
						this.shopItemPanels[i].Setup(storeItem, true, new listItem_Shop.itemSelected(VillageManager.TryGetMenu<menu_Shop>().BuyItem), false);
						this.selectionDots[i].gameObject.SetActive(true);
					}
				}
			}
		}
		else
		{
			int lastSeenId = BlitzPlayerPrefs.GetInt("lastSeenStorePanelId", 0);
			// Keeps only the three lowest-order items, which fits the three panels and dots.
			soArr = (from x in soArr.OrderBy((GSStoreItems x) => x.order)
			select x).Take(3).ToArray<GSStoreItems>();
			Debug.Log("Sorted array of store front packs " + soArr);
			int num = Array.IndexOf<GSStoreItems>(soArr, (from x in soArr
			select x into x
			where x.ID == lastSeenId
			select x).FirstOrDefault<GSStoreItems>());
			// If the pack seen last time would come first, it swaps with the second, so a
			// different pack leads this time.
			if (num == 0 && soArr.Length > 1)
			{
				GSStoreItems gsstoreItems = soArr[0];
				soArr[0] = soArr[1];
				soArr[1] = gsstoreItems;
			}
			for (int j = 0; j < soArr.Length; j++)
			{
				if (!(soArr[j] == null))
				{
					if (soArr[j].frontImage != null)
					{
						this.itemCount++;
						this.shopItemPanels[j].Setup(soArr[j], true, new listItem_Shop.itemSelected(VillageManager.TryGetMenu<menu_Shop>().BuyItem), false);
						this.selectionDots[j].gameObject.SetActive(true);
						Debug.Log(string.Concat(new object[]
						{
							"shopItemPanel ",
							j,
							" setup as ",
							soArr[j].name,
							" visible: ",
							soArr[j].visible,
							" hide key: ",
							soArr[j].hideKey,
							"req key: ",
							soArr[j].reqKey,
							" hide Store Item ID: ",
							soArr[j].hideStoreItemID
						}));
					}
				}
			}
			Debug.Log("Post shopItemPanels setup array" + soArr);
		}
	}

	public void ItemSelected(listItem_Shop lsi)
	{
		if (this.isSwiping)
		{
			return;
		}
		BloopAnimation.StartBloop(lsi.gameObject);
		lsi.Button_buy();
	}

	private void ShiftTargetPanel(char direction)
	{
		if (this.isSliding)
		{
			return;
		}
		if (this.itemCount <= 1)
		{
			return;
		}
		this.autoSlideTime = 0f;
		// Saves the old index so the outgoing panel and dot can be found after the index changes.
		int num = this.selectedIndex;
		if (direction == 'r')
		{
			this.selectedIndex--;
		}
		else if (direction == 'l')
		{
			this.selectedIndex++;
		}
		// Wraps the index. For example, with itemCount 3, 'l' from index 2 gives 3, which becomes
		// 0, and 'r' from 0 gives -1, which becomes 2.
		if (this.selectedIndex >= this.itemCount)
		{
			this.selectedIndex = 0;
		}
		else if (this.selectedIndex < 0)
		{
			this.selectedIndex = this.itemCount - 1;
		}
		if (num != this.selectedIndex)
		{
			// For 'l', num2 is 562, so the old panel slides out to -562 and the new one enters
			// from +562. For 'r', the directions are mirrored.
			float num2 = (direction != 'l') ? -562f : 562f;
			this.isSliding = true;
			BlitzPlayerPrefs.SetInt("lastSeenStorePanelId", this.shopItemPanels[this.selectedIndex].m_StoreObj.ID);
			// Only this tween clears isSliding, so the next shift waits for the outgoing panel to
			// finish.
			this.shopItemPanels[num].GetComponent<RectTransform>().DOAnchorPos(new Vector2(-num2, this.yAxisCentering), 0.3f, false).OnComplete(delegate
			{
				this.isSliding = false;
			});
			// Places the incoming panel off-screen first, so it always slides in from the side the
			// motion comes from.
			this.shopItemPanels[this.selectedIndex].GetComponent<RectTransform>().anchoredPosition = new Vector2(num2, this.yAxisCentering);
			this.shopItemPanels[this.selectedIndex].GetComponent<RectTransform>().DOAnchorPos(new Vector2(0f, this.yAxisCentering), 0.3f, false);
			this.selectionDots[num].color = new Color(1f, 1f, 1f, 0.4f);
			this.selectionDots[this.selectedIndex].color = Color.white;
		}
	}

	private void Update()
	{
		this.autoSlideTime += Time.deltaTime;
		if (this.autoSlideTime >= 6f)
		{
			if (this.itemCount > 0)
			{
				this.autoSlideTime = 0f;
				this.ShiftTargetPanel('l');
			}
		}
	}

	public void MenuSwipped(BaseEventData baseData)
	{
		PointerEventData pointerEventData = (PointerEventData)baseData;
		// A leftward drag (negative delta) moves to the next panel. A rightward drag moves to the
		// previous one.
		if (pointerEventData.delta.x < 0f)
		{
			this.ShiftTargetPanel('l');
		}
		else if (pointerEventData.delta.x > 0f)
		{
			this.ShiftTargetPanel('r');
		}
		this.isSwiping = false;
	}

	public void MenuSwipeStart(BaseEventData gesture)
	{
		this.isSwiping = true;
	}
}
