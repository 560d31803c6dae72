/*
 * Opens each developer test scene from the village by name, finds its driving component, works it
 * the way a developer would, and checks the visible result. Open waits until the scene is active
 * and the component exists, and it returns that component. Most tests go back to the village in
 * finally through the post-battle clear manager's village entry, so the next test starts from the
 * same place. The battle tester test instead ends by restarting the game.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The developer test scenes, each started as the host starts it: by its name, with what the host names in it.</summary>
public class DevSceneTests
{
	/// <summary>
	/// The scene is loaded from the village so that the village entry in BackToVillage has a state
	/// to return to.
	/// </summary>
	static T Open<T>(string scene) where T : Component
	{
		World.Village();
		SceneManager.LoadScene(scene);
		T found = null;
		// found is assigned inside the condition, so it holds the component from the poll that
		// succeeded.
		Assert.True(World.Until(() => SceneManager.GetActiveScene().name == scene && (found = Object.FindObjectOfType<T>()) != null));
		return found;
	}

	/// <summary>A developer scene has no way back of its own: the game enters the village as it does after a battle.</summary>
	static void BackToVillage()
	{
		Singleton<PostBattleClearManager>.Instance.EnterVillage();
		// The village counts as reached only once its manager is ready and the post-battle clear
		// has finished, which is the same check as after a battle.
		Assert.True(World.Until(() => VillageManager.Instance != null && VillageManager.Instance.IsReady() && Singleton<PostBattleClearManager>.Instance.IsDone(), 3000));
	}

	static Button Labelled(Component root, string label)
	{
		// Matches the text of each button's first child Text. First throws if no button has that
		// label, which fails the test at that point.
		return root.GetComponentsInChildren<Button>().First(b => b.GetComponentInChildren<Text>().text == label);
	}

	/// <summary>A picked team fights battle 1 on the picked map and the game returns to BattleTester.</summary>
	[Fact]
	public void BattleTesterFightsATestBattleAndReturnsToItsScene()
	{
		World.Relaunch(); // a developer opens the tester in a fresh game, no other battle's data behind it
		menu_BattleTester tester = Open<menu_BattleTester>("BattleTester");
		tester.Setup();
		// Dropdown values 1, 2 and 3 give heroes of class IDs 1, 2 and 3, as the assertion after
		// the battle checks.
		tester.playerTeam1.dropdown.value = 1;
		tester.playerTeam2.dropdown.value = 2;
		tester.playerTeam3.dropdown.value = 3;
		// FindIndex gives −1 if no option reads Beach, so the map assertion would then fail.
		tester.areaDropdown.value = tester.areaDropdown.options.FindIndex(o => o.text == "Beach");
		tester.battleDropdown.value = 1;
		// Turns on the saved auto battle setting, so the test battle plays with no input.
		PlayerPrefs.SetInt(menu_BattleOptions.GAME_AUTOBATTLE_KEY, 1);
		tester.FightPressed();
		Assert.True(World.Until(() => BattleManager.IsBattleOver(), 6000));
		Assert.True(BattleInitData.isBattleTest);
		Assert.Equal("Beach", BattleInitData.map.name);
		Assert.Equal(new[] { 1, 2, 3 }, BattleInitData.heroes.Select(c => c.classID));
		// After the battle, the game loads BattleTester again and a fresh tester is found there.
		Assert.True(World.Until(() => SceneManager.GetActiveScene().name == "BattleTester" && (tester = Object.FindObjectOfType<menu_BattleTester>()) != null, 600));
		StartSceneManager.RestartGame(); // nothing in BattleTester leads to the village: the game starts again
		World.Village();
	}

	[Fact]
	public void FormationTesterPlacesItsChildrenByTheMapsFormation()
	{
		FormationTester tester = Open<FormationTester>("FormationTester");
		// Builds a line formation for as many placements as the tester has children, so its name
		// and positions can be compared.
		Formation2 line = Formation2.Line(tester.transform.childCount, true, false);
		try
		{
			// The tester renames itself after the formation it applied.
			Assert.True(World.Until(() => tester.name == "Formation_" + line.name, 5));
			Assert.Equal(4, line.GetPlacementCount());
			for (int i = 0; i < line.GetPlacementCount(); i++)
			{
				Assert.Equal("Placement " + i, tester.transform.GetChild(i).name);
				// Child i must be named Placement i and sit at the formation's position i.
				Assert.Equal(line.GetPlacement(i).mPosition, tester.transform.GetChild(i).localPosition);
			}
		}
		finally { BackToVillage(); }
	}

	[Fact]
	public void StatusEffectTesterButtonsApplyAndEndAnEffectMaterial()
	{
		StatusEffectTester tester = Open<StatusEffectTester>("StatusEffectTester");
		try
		{
			Renderer renderer = tester.m_Tester.GetComponent<StatusEffects>().m_TargetRenderer;
			// The renderer's own material before any effect is added.
			Material own = renderer.materials[0];
			// Two buttons plus three per effect. For example, two effects give 8 buttons.
			Assert.True(World.Until(() => tester.m_ButtonParent.GetComponentsInChildren<Button>().Length == 2 + 3 * tester.m_Effects.Length, 5));
			Labelled(tester.m_ButtonParent, "Test 0").onClick.Invoke();
			// Test 0 appends effect 0's material after the renderer's own material.
			Assert.Equal(new[] { own, tester.m_Effects[0] }, renderer.materials);
			Labelled(tester.m_ButtonParent, "End 0").onClick.Invoke();
			// End 0 takes the effect material away, possibly over several frames, until only one
			// material is left.
			Assert.True(World.Until(() => renderer.materials.Length == 1, 120));
		}
		finally { BackToVillage(); }
	}

	[Fact]
	public void MovementTesterTurnsAroundAtItsTether()
	{
		MovementTester mover = Open<MovementTester>("MovementTester");
		try
		{
			// The mover first travels toward positive z.
			Assert.True(World.Until(() => mover.transform.position.z > 7f, 600));
			Assert.True(mover.transform.forward.z > 0f);
			// At the tether it turns to face negative z. By then its z lies within one unit below
			// tetherDistance.
			Assert.True(World.Until(() => mover.transform.forward.z < 0f, 600));
			Assert.InRange(mover.transform.position.z, mover.tetherDistance - 1f, mover.tetherDistance);
		}
		finally { BackToVillage(); }
	}

	[Fact]
	public void TestActionScenePlaysItsActionToItsEnd()
	{
		ActionController action = Open<ActionController>("TestActionSceneManager");
		try
		{
			// Unity's null check is true once the controller's object has been destroyed, which
			// happens when its action ends.
			Assert.True(World.Until(() => action == null, 300));
		}
		finally { BackToVillage(); }
	}

	[Fact]
	public void UIAnimatorTestDrivesAlphaAndScaleAlongItsCurvesAfterItsDelay()
	{
		UIAnimatorTest.UIAnimationHandler handler = Open<UIAnimatorTest>("UIAnimatorTest").m_AnimationHandlers[0];
		try
		{
			// Five frames in, the text is still fully transparent because the animation's delay
			// has not yet passed.
			Engine.RunFrames(5);
			Assert.Equal(0f, handler.m_Text.color.a);
			Assert.True(World.Until(() => handler.m_Text.color.a >= 1f, 300));
			// When alpha reaches 1, the curves leave x scaled to 2 and y at 1.
			Assert.Equal(2f, handler.m_RectTransform.localScale.x);
			Assert.Equal(1f, handler.m_RectTransform.localScale.y);
		}
		finally { BackToVillage(); }
	}

	[Fact]
	public void IntroTestManagerPlaysABossIntroOnItsMapAndResets()
	{
		IntroTestManager tester = Open<IntroTestManager>("IntroTestManager");
		try
		{
			// The button is found by the character name written on it.
			Button golem = Labelled(tester.m_TestButtonSample.transform.parent, "Char_SandGolem");
			golem.onClick.Invoke();
			// Choosing a boss hides the row of test buttons.
			Assert.False(tester.m_TestButtonSample.transform.parent.gameObject.activeSelf);
			Assert.Same(tester.m_Boss, IntroManager.Get().m_Boss);
			Assert.False(IntroManager.IsFinished());
			Assert.True(World.Until(() => Time.timeScale == 8f, 60)); // the heroes' walk-in plays fast, then back to normal time
			Assert.True(World.Until(() => Time.timeScale == 1f, 600));
			// The first and third test characters end up at different places.
			Assert.NotEqual(tester.m_TestCharacters[0].transform.position, tester.m_TestCharacters[2].transform.position);
			RailManager map = tester.m_Map;
			// Reset destroys the map. After one frame the stored reference compares equal to null,
			// and the test buttons are shown again.
			tester.Reset();
			Engine.RunFrames(1);
			Assert.True(map == null);
			Assert.True(tester.m_TestButtonSample.transform.parent.gameObject.activeSelf);
		}
		finally
		{
			// The base time scale is set back to 1, so a failure during the fast walk-in does not
			// leave later tests running at 8.
			Core.TimeScaleManager.SetBaseTimeScale(1f);
			BackToVillage();
		}
	}
}
