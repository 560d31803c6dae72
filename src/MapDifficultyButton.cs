/*
 * Holds scene references to a map button's glow and lock images, its Button and a desaturator; it
 * has no behaviour of its own.
 */
using UnityEngine;

public class MapDifficultyButton : MonoBehaviour {

    public GameObject glowImg;
    public GameObject lockImg;
    public UnityEngine.UI.Button button;
    public UIDesaturater desaturator;
}
