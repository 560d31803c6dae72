/*
 * Shows one checkmark for each completed placement match and runs the trophy tween on each
 * checkmark from index lastShowProgress onward.
 */
using LitJson;
using UnityEngine;
using UnityEngine.UI;

public partial class menu_PvpPlacementMatches : MonoBehaviour
{
    [SerializeField]
    private Image[] Checkmarks;

    public void Setup(int progress, int lastShowProgress)
    {
        for (int check = 0; check < Checkmarks.Length; check++)
        {
            // With progress 3, checkmarks 0 to 2 are shown; with lastShowProgress 2, index 2 and
            // every later index are tweened.
            Checkmarks[check].gameObject.SetActive((progress - 1) >= check);
            if (check >= lastShowProgress)
            {
                TweenTrophy(Checkmarks[check]);
            }
        }
    }
}
