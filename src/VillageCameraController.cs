using DG.Tweening;
using UnityEngine;
#if UNITY_INAPPPURCHASING
using UnityEngine.Purchasing;
#endif

public class VillageCameraController : MonoBehaviour
{
}
