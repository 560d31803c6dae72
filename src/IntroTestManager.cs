using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

#if UNITY_EDITOR
using UnityEditor;
#endif

using System.Collections;

public class IntroTestManager : MonoBehaviour
{
	[Serializable]
	public class IntroTest : TestEnvironment
	{
		public GameObject m_BossPrefab;
		public IntroController m_IntroControllerPrefab;
	}

	public GameObject m_TestButtonSample;

	public IntroTest[] m_TestIntros = new IntroTest[] {};

	public GameObject[] m_TestCharacters = new GameObject[3];

	public RailManager m_Map;
	public GameObject m_Boss;

	public void Reset()
	{
		StopAllCoroutines();
		if (m_Map != null)
		{
			Destroy (m_Map.gameObject);
		}
		if (m_Boss != null)
		{
			Destroy (m_Boss.gameObject);
		}

		CharacterMovementController[] cmcs = FindObjectsOfType<CharacterMovementController> ();
		foreach(CharacterMovementController cmc in cmcs)
		{
			Destroy (cmc.gameObject);
		}

		m_TestButtonSample.transform.parent.gameObject.SetActive (true);
		IntroManager.Get ().m_BattleHUD.SetActive (false);
	}

	private void Awake()
	{
		for(int i = 0; i < m_TestIntros.Length; i++)
		{
			int index = i;

			Button button = Instantiate(m_TestButtonSample).GetComponent<Button>();
			button.GetComponent<RectTransform>().SetParent(m_TestButtonSample.transform.parent, false);
			button.GetComponentInChildren<Text>().text = m_TestIntros[index].m_BossPrefab.name;
			button.onClick.AddListener(() => { TestIntro(index); });
			button.gameObject.SetActive(true);
		}

		Singleton<AudioManager>.Instance.SetGameState(AudioManager.GameState.TEST, string.Empty);
	}

	private void TestIntro(int index)
	{
		IntroManager.Get ().m_BattleHUD.SetActive (true);
		m_TestButtonSample.transform.parent.gameObject.SetActive (false);

		LoadIntro (index);
	}

	private void LoadIntro(int index)
	{
		IntroManager.Get().m_IntroTestPrefab = m_TestIntros[index].m_IntroControllerPrefab;
		GameObject mapGO = TestEnvironment.LoadPrefab(m_TestIntros[index].m_MapBundlePath, m_TestIntros[index].m_MapPrefabName);
		if (mapGO == null)
		{
			return;
		}
		
		m_Map = Instantiate(mapGO).GetComponent<RailManager>();

		m_Boss = Instantiate(m_TestIntros[index].m_BossPrefab);
		m_Boss.GetComponent<BattleChar>().flip();		
		
		// NOTE: m_Boss will automatically be destroyed during one of the Intro State transitions.
		IntroManager.Get().m_Boss = m_Boss;

		int playerIndex = 0;
		m_Map.AddOpponentBoss(2, m_Boss.transform, playerIndex);

		foreach(GameObject character in m_TestCharacters)
		{
			m_Map.AddPlayerCharacter(character.transform, playerIndex);
			++playerIndex;
		}

		m_Map.SetupBossIntro();

		StartCoroutine(PlayIntro());
	}
	
	private Core.SimpleTransform CalculateCameraOrientation(Core.SimpleTransform waypointOrientation, Vector3 cameraPositionOffset, Vector3 cameraLookPointOffset)
	{
		Vector3 lookPoint = waypointOrientation.GetPosition() + (waypointOrientation.GetRotation() * cameraLookPointOffset);
		Vector3 cameraPosition = waypointOrientation.GetPosition() + (waypointOrientation.GetRotation() * cameraPositionOffset);

		Vector3 direction = (lookPoint - cameraPosition).normalized;
		return new Core.SimpleTransform(cameraPosition, Quaternion.LookRotation(direction));
	}

	private IEnumerator PlayIntro()
	{
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();

		Core.SimpleTransform waypointOrientation = m_Map.GetCurrentPlayerControllerOrientation();
		CameraOrientation2 cameraOrientation = m_Map.m_RailMovementSettings.FindCameraOrientation(m_Map.m_MapID);
		Core.SimpleTransform worldCameraOrientation = CalculateCameraOrientation(waypointOrientation, cameraOrientation.m_CameraPositionOffset, cameraOrientation.m_CameraLookPointOffset);
		CameraMovementController.Get().StartTransition(worldCameraOrientation, 0.0f);
		CameraMovementController.Get().BlendFOV(cameraOrientation.m_FieldOfView, 0.0f, false);

		Core.TimeScaleManager.SetBaseTimeScale(8.0f);
		yield return new WaitForSeconds(m_Map.StartPlayerMovement() + 0.1f);
		yield return new WaitForSeconds(m_Map.StartPlayerMovement() / 2.0f);
		Core.TimeScaleManager.SetBaseTimeScale(1.0f);
	}
}
