using UnityEngine;

/// <summary>
/// A tooltip panel that zoops in each time it is shown; Close zoops it out.
/// </summary>
[RequireComponent(typeof(ZoopAnimation))]
public class ToolTipAnimated : MonoBehaviour
{
    private void OnEnable()
    {
        ZoopAnimation.ForceZoop(gameObject);
    }

    public void Close()
    {
        GetComponent<ZoopAnimation>().ZoopEvent(false);
    }
}
