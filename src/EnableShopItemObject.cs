/*
 * Shows or hides its GameObject in response to two message methods: Always is shown for both, and
 * ShopList and ShopPreviewMenu only for their own message.
 */
using UnityEngine;

public class EnableShopItemObject : MonoBehaviour
{
    [SerializeField]
    private EnabledState m_EnabledState;

    public enum EnabledState
    {
        Always,
        ShopList,
        ShopPreviewMenu
    }

    public void ShopListMsg()
    {
        gameObject.SetActive(m_EnabledState == EnabledState.Always || m_EnabledState == EnabledState.ShopList);
    }

    public void ShopPreviewMenuMsg()
    {
        gameObject.SetActive(m_EnabledState == EnabledState.Always || m_EnabledState == EnabledState.ShopPreviewMenu);
    }
}
