/*
 * Drives one experience-potion button for a chosen unit, showing the potion's name, the XP it
 * grants and how many are left. Setup sums the potion's attribute values into the XP amount and
 * refreshes quantity and usability. A press hands the item ID and XP amount to the caller's
 * callback and decrements the local count. Holding the button repeats the press from Update about
 * ten times a second until the stock runs out, the unit reaches its level cap or the button is
 * released.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Core.UI;
using DB;

public class listItem_ExpCrystal : MonoBehaviour
{
	[SerializeField]
	private ButtonBehaviour m_Button;

	[SerializeField]
	private Text m_TxtQuantity;

	[SerializeField]
	private Text m_TxtName;

	[SerializeField]
	private Text m_TxtDesc;

	[SerializeField]
	private Image m_ImgExp;

	[SerializeField]
	private SpriteSwapper m_ImgSwapper;

	[SerializeField]
	private UIDesaturater m_ZeroCountDesaturator;

	/// <summary>
	/// Hold repeat rate: a held button fires again once more than 1/10 s has built up.
	/// </summary>
	private const float POTIONS_PER_SECOND = 10;

	public static listItem_ExpCrystal Instantiate(int unitID, int itemID, int q, Action<int, int> usePotionAction)
	{
		listItem_ExpCrystal expCrystal = Instantiate(Resources.Load<listItem_ExpCrystal>(ResourcePaths.LISTITEM_EXPCRYSTAL_RESOURCES_PATH));
		expCrystal.Setup(unitID, itemID, q, usePotionAction);
		return expCrystal;
	}
	
	public void Setup(int unitID, int itemID, int q, Action<int, int> usePotionAction)
	{
		m_UsePotionAction = usePotionAction;

		// The XP shown and passed on is the sum of val1 over all of the item's attributes, e.g.
		// two attributes of 50 and 100 give "+150".
		GSItem potion = ItemDB.GetItem(itemID);
		m_ExpAmount = 0;
		List<GSItemAttributes> attribs = ItemDB.GetItemAttributes(itemID);
		foreach(GSItemAttributes attrib in attribs)
		{
			m_ExpAmount += attrib.val1;
		}

		m_TxtName.text = potion.localizedDisplayName;
		LocUtil.AssignText(m_TxtDesc, "+" + m_ExpAmount + " " + I2.Loc.ScriptLocalization.TXT_SCRIPTS_Generic_XP.ToUpper());

		m_UnitID = unitID;
		m_ItemID = itemID;

		if (!string.IsNullOrEmpty(potion.img))
		{
			m_ImgSwapper.SetSprite(potion.img);
		}

		// Add quantity to text and show/hide button
		SetQuantity(q);

		// Will determine if the btn is clickable or not
		CheckUsable();
	}

	public void ButtonPressed()
	{
		// With no stock, a press only opens the out-of-potions tooltip and sends nothing.
		if (m_Quantity == 0)
		{
			Tooltip.Get().OpenTooltip("OutOfPotions");
			return;
		}
		else
		{
			// The unit is read from the current user's units by m_UnitID; at or above the rank's
			// max level the hold is stopped and the button disabled instead of using a potion.
			int currentLevel = GSLevelExperience.levelFromExperience(BlitzHelper.currentUser.units[m_UnitID].rarity, BlitzHelper.currentUser.units[m_UnitID].displayExp);
			int currentMaxLevel = Unit.GetMaxLevel(BlitzHelper.currentUser.units[m_UnitID].rank);
			if (currentLevel >= currentMaxLevel)
			{
				ButtonReleased();

				// Update our button as non-interactable
				m_Button.interactable = false; 
				return;
			}

			// The callback does the actual use; this item only tracks its displayed count.
			m_UsePotionAction(m_ItemID, m_ExpAmount);		

			SetQuantity(m_Quantity-1);

			// Check again since we used one and we need to turn off our button
			CheckUsable();
		}
	}

	/// <summary>
	/// Called on hold start and again by Update on every repeat interval, so each call restarts the
	/// timer and fires one more press while stock remains.
	/// </summary>
	public void ButtonHeld()
	{
		// Reset our timer
		m_Timer = 0;

		m_Hold = true;

		if (m_Quantity > 0)
		{
			ButtonPressed();
		}
	}

	public void ButtonReleased()
	{
		m_Hold = false;
	}

	/// <summary>
	/// Returns false, and ends any hold, when the unit is level-capped or no potions remain; Update
	/// uses this to stop repeating.
	/// </summary>
	private bool CheckUsable()
	{
		int currentLevel = GSLevelExperience.levelFromExperience(BlitzHelper.currentUser.units[m_UnitID].rarity, BlitzHelper.currentUser.units[m_UnitID].displayExp);
		int currentMaxLevel = Unit.GetMaxLevel(BlitzHelper.currentUser.units[m_UnitID].rank);
		if (currentLevel >= currentMaxLevel || m_Quantity <= 0)
		{
			ButtonReleased();

			return false;
		}

		return true;
	}

	private void SetQuantity(int quantity)
	{
		// m_Quantity starts at -1, so the first call always refreshes the display, even for a
		// count of 0.
		if (m_Quantity == quantity)
		{
			return;
		}

		// Negative counts are clamped to 0; at 0 the icon and count turn grey and the desaturator
		// is switched on.
		m_Quantity =Mathf.Max(quantity, 0);
		m_TxtQuantity.text = "x" + m_Quantity;

		if (m_Quantity == 0)
		{
			m_ImgExp.color = Color.grey;
			m_TxtQuantity.color = Color.grey;

			m_ZeroCountDesaturator.SetGreyscaled(true);
		}
		else
		{
			m_ImgExp.color = Color.white;
			m_TxtQuantity.color = ColorConstants.potionQtyBlue;

			m_ZeroCountDesaturator.SetGreyscaled(false);
		}
	}

	private void Update()
	{
		if (!CheckUsable())
		{
			return;
		}

		// Update adds no more than one press per frame, so at low frame rates the repeat rate
		// falls below ten per second.
		if (m_Hold)
		{
			// Check for hold
			m_Timer += Time.deltaTime;

			if (m_Timer > (1/POTIONS_PER_SECOND))
			{
				// Reset our timer
				m_Timer = 0;
				ButtonHeld();
			}
		}
	}

	private Action<int, int> m_UsePotionAction;
	private int m_UnitID;
	private int m_ItemID;
	private int m_ExpAmount;

	/// <summary>
	/// -1 marks "not yet set" so SetQuantity never skips its first refresh.
	/// </summary>
	private int m_Quantity = -1;
	
	private bool m_Hold;
	private float m_Timer;
}
