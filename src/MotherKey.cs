using UnityEngine;

/// <summary>
/// Marks the village's summon key object, which VillageManager finds to attach its notifier.
/// </summary>
public class MotherKey : MonoBehaviour
{
}
