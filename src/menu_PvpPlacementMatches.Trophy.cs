using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public partial class menu_PvpPlacementMatches
{
    /// <summary>
    /// Pops a newly earned checkmark in: it grows from nothing to its size.
    /// </summary>
    private void TweenTrophy(Image checkmark)
    {
        if (!checkmark.gameObject.activeSelf)
        {
            return;
        }
        Transform t = checkmark.transform;
        Vector3 scale = t.localScale == Vector3.zero ? Vector3.one : t.localScale;
        t.localScale = Vector3.zero;
        t.DOScale(scale, 0.4f).SetEase(Ease.OutBack);
    }
}
