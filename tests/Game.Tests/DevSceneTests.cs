using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class DevSceneTests
{
	/// <summary>The BattleTester scene's menu (its scene content isn't written: built from its own class): a picked team fights battle 1 and returns to BattleTester.</summary>
	[Fact]
	public void BattleTesterFightsATestBattleAndReturnsToItsScene()
	{
		World.Village();
		menu_BattleTester tester = new GameObject("menu_BattleTester").AddComponent<menu_BattleTester>();
		Engine.FillPlaceholders(tester);
		tester.areaDropdown.captionText = tester.areaDropdown.gameObject.AddComponent<UnityEngine.UI.Text>();
		tester.Setup();
		foreach (listItem_BattleTesterHeroSelect slot in new[] { tester.playerTeam1, tester.playerTeam2, tester.playerTeam3 })
			slot.dropdown.value = 1 + System.Array.IndexOf(new[] { tester.playerTeam1, tester.playerTeam2, tester.playerTeam3 }, slot);
		tester.areaDropdown.value = tester.areaDropdown.options.FindIndex(o => o.text == "Beach");
		tester.battleDropdown.value = 1;
		PlayerPrefs.SetInt(menu_BattleOptions.GAME_AUTOBATTLE_KEY, 1);
		tester.FightPressed();
		try
		{
			Assert.True(World.Until(() => BattleManager.IsBattleOver(), 6000));
			Assert.True(BattleInitData.isBattleTest);
			Assert.Equal(3, BattleInitData.heroes.Count);
			Assert.True(World.Until(() => SceneManager.GetActiveScene().name == "BattleTester", 600));
			Assert.NotNull(Object.FindObjectOfType<menu_BattleTester>());
		}
		finally
		{
			BattleInitData.Reset();
			Singleton<PostBattleClearManager>.Instance.EnterVillage();
			Assert.True(World.Until(() => VillageManager.Instance != null && VillageManager.Instance.IsReady() && Singleton<PostBattleClearManager>.Instance.IsDone(), 3000));
		}
	}
}

/// <summary>The other developer test scenes: their content isn't written, so each is built from its own classes.</summary>
public class DevTestSceneTests : System.IDisposable
{
	readonly List<GameObject> m_Made = new List<GameObject>();

	public DevTestSceneTests() { World.Village(); }

	public void Dispose()
	{
		foreach (GameObject g in m_Made)
			Object.DestroyImmediate(g);
	}

	T Make<T>(string name, bool active = true) where T : Component
	{
		GameObject g = new GameObject(name);
		g.SetActive(active);
		m_Made.Add(g);
		return g.AddComponent<T>();
	}

	GameObject Model(string name)
	{
		GameObject g = Object.Instantiate(DMBundleUtil.LoadAsset<GameObject>(name));
		m_Made.Add(g);
		return g;
	}

	/// <summary>A button with its label, as the test scenes' button samples are.</summary>
	Button LabelledButton(string name, Transform parent)
	{
		Button b = Make<RectTransform>(name).gameObject.AddComponent<Button>();
		b.transform.SetParent(parent, false);
		new GameObject("Label", typeof(Text)).transform.SetParent(b.transform, false);
		return b;
	}

	[Fact]
	public void FormationTesterPlacesItsChildrenByTheMapsFormation()
	{
		RailManager map = Model("Env_Beach").GetComponent<RailManager>();
		map.m_MapID = 7;
		RailMovementSettings2 settings = RailManager.LoadRailMovementSettings();
		Formation2 wide = new Formation2 { name = "Wide", m_MapID = 7, m_Player = true, m_Positions = new[] { new Vector3(-5f, 0f, 0f), new Vector3(5f, 0f, 1f) } };
		settings.m_Formations.Add(wide);
		try
		{
			FormationTester tester = Make<FormationTester>("Formation");
			tester.m_Player = true;
			new GameObject("a").transform.SetParent(tester.transform, false);
			new GameObject("b").transform.SetParent(tester.transform, false);
			Engine.RunFrames(1);
			Assert.Equal("Formation_Wide", tester.name);
			Assert.Equal("Placement 1", tester.transform.GetChild(1).name);
			Assert.Equal(new Vector3(5f, 0f, 1f), tester.transform.GetChild(1).localPosition);
			map.m_MapID = 8; // no formation of its own: the plain line
			Engine.RunFrames(1);
			Assert.Equal("Formation_Line2", tester.name);
		}
		finally { settings.m_Formations.Remove(wide); }
	}

	[Fact]
	public void StatusEffectTesterButtonsApplyAndEndAnEffectMaterial()
	{
		GameObject model = Model("Char_Knight");
		MeshRenderer renderer = model.AddComponent<MeshRenderer>();
		model.AddComponent<StatusEffects>().m_TargetRenderer = renderer;
		StatusEffectTester tester = Make<StatusEffectTester>("StatusEffectTester", false);
		tester.m_Tester = model;
		tester.m_ButtonParent = tester.transform;
		tester.m_Button = LabelledButton("Button", tester.transform);
		Material frozen = new Material { name = "Frozen", color = Color.cyan };
		tester.m_Effects = new[] { frozen };
		tester.gameObject.SetActive(true);
		Engine.RunFrames(1);
		System.Func<string, Button> button = label => tester.GetComponentsInChildren<Button>().First(b => b.GetComponentInChildren<Text>().text == label);
		button("Test 0").onClick.Invoke();
		Assert.Equal(new[] { renderer.materials[0], frozen }, renderer.materials);
		button("End 0").onClick.Invoke();
		Assert.True(World.Until(() => renderer.materials.Length == 1, 120));
	}

	[Fact]
	public void MovementTesterTurnsAroundAtItsTether()
	{
		MovementTester mover = Make<MovementTester>("Mover");
		mover.testSpeed = MovementTester.Speed.Enemy;
		mover.tetherDistance = 10f;
		Assert.True(World.Until(() => mover.transform.position.z > 7f, 600));
		Assert.True(mover.transform.forward.z > 0f);
		Assert.True(World.Until(() => mover.transform.forward.z < 0f, 600));
		Assert.InRange(mover.transform.position.z, 9f, 10f);
	}

	[Fact]
	public void TestActionScenePlaysItsActionToItsEnd()
	{
		ActionController action = Make<ActionController>("Action");
		action.autoStart = false;
		TestActionSceneManager scene = Make<TestActionSceneManager>("TestActionSceneManager", false);
		typeof(TestActionSceneManager).GetField("ac", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(scene, action);
		scene.gameObject.SetActive(true);
		Assert.True(World.Until(() => action == null, 300));
	}

	[Fact]
	public void UIAnimatorTestDrivesAlphaAndScaleAlongItsCurvesAfterItsDelay()
	{
		UIAnimatorTest animator = Make<UIAnimatorTest>("UIAnimatorTest");
		Text text = Make<RectTransform>("Text").gameObject.AddComponent<Text>();
		text.color = new Color(1f, 1f, 1f, 0.25f);
		animator.m_AnimationHandlers = new[] { new UIAnimatorTest.UIAnimationHandler { m_Delay = 0.5f, m_Text = text, m_RectTransform = text.rectTransform,
			m_AlphaCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f), m_ScaleXCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 2f) } };
		Engine.RunFrames(5);
		Assert.Equal(0.25f, text.color.a);
		Assert.True(World.Until(() => text.color.a >= 1f, 300));
		Assert.Equal(2f, text.rectTransform.localScale.x);
		Assert.Equal(1f, text.rectTransform.localScale.y);
	}

	[Fact]
	public void IntroTestManagerPlaysABossIntroOnItsMapAndResets()
	{
		IntroManager intro = Make<IntroManager>("IntroManager");
		intro.m_BattleHUD = new GameObject("BattleHUD");
		m_Made.Add(intro.m_BattleHUD);
		GameObject camera = Make<Camera>("Main Camera").gameObject;
		camera.tag = "MainCamera";
		camera.AddComponent<CameraMovementController>();
		IntroTestManager tester = Make<IntroTestManager>("IntroTestManager", false);
		tester.m_TestButtonSample = LabelledButton("Sample", Make<RectTransform>("Buttons").transform).gameObject;
		tester.m_TestIntros = new[] { new IntroTestManager.IntroTest { m_MapBundlePath = "abm_env", m_MapPrefabName = "Env_Beach",
			m_BossPrefab = DMBundleUtil.LoadAsset<GameObject>("Char_SandGolem"), m_IntroControllerPrefab = Resources.Load<IntroController>("IntroTest") } };
		tester.m_TestCharacters = new[] { Model("Char_Knight"), Model("Char_Druid"), Model("Char_Mage") };
		tester.gameObject.SetActive(true);
		Button golem = tester.m_TestButtonSample.transform.parent.GetComponentsInChildren<Button>().Single(b => b.gameObject != tester.m_TestButtonSample);
		Assert.Equal("Char_SandGolem", golem.GetComponentInChildren<Text>().text);
		try
		{
			golem.onClick.Invoke();
			Assert.False(tester.m_TestButtonSample.transform.parent.gameObject.activeSelf);
			Assert.Same(tester.m_Boss, intro.m_Boss);
			Assert.False(IntroManager.IsFinished());
			Assert.True(World.Until(() => Time.timeScale == 8f, 60)); // the heroes' walk-in plays fast, then back to normal time
			Assert.True(World.Until(() => Time.timeScale == 1f, 600));
			Assert.NotEqual(tester.m_TestCharacters[0].transform.position, tester.m_TestCharacters[2].transform.position);
			RailManager map = tester.m_Map;
			tester.Reset();
			Engine.RunFrames(1);
			Assert.True(map == null);
			Assert.True(tester.m_TestButtonSample.transform.parent.gameObject.activeSelf);
		}
		finally { Core.TimeScaleManager.SetBaseTimeScale(1f); }
	}
}
