using UnityEngine;
#if UNITY_INAPPPURCHASING
#endif

public class VillageCameraController : MonoBehaviour
{
}
