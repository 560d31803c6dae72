using UnityEngine.UI;

namespace Core
{
    /// <summary>
    /// A button whose screen position anchors the tooltip that its click opens.
    /// </summary>
    public class ClickableTooltip : Button
    {
    }
}
