/*
 * Shop purchase success popup with no behavior beyond the base menu.
 */
using UnityEngine;

public class menu_ShopBuySuccess : GameMenu
{
}
