using UnityEngine;

namespace UI
{
    //Base class for all scriptable UI animations
    public class UICustomAnimation : ScriptableObject
    {
        /// <summary>
        /// Every derived animation asset defaults to 1 unless changed in the asset.
        /// </summary>
        public float m_ContentDuration = 1;
    }
}
