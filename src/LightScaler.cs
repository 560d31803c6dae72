/*
 * Stores inspector-set intensity and range scale factors and an apply flag, plus hidden serialized
 * applied-scale values and an applied flag, all defaulting to no change.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LightScaler : MonoBehaviour
{
	[SerializeField] private bool m_ApplyScale = false;
	[HideInInspector][SerializeField] private bool m_ScaleApplied = false;

	[SerializeField] private float m_IntensityScale = 1.0f;
	[SerializeField] private float m_RangeScale = 1.0f;

	[HideInInspector][SerializeField] private float m_AppliedIntensityScale = 1.0f;
	[HideInInspector][SerializeField] private float m_AppliedRangeScale = 1.0f;
}
