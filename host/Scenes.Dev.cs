// The developer test scenes: in Unity each is a scene that a developer opens and plays. Each is
// named after its class and holds what that class looks up; `dotnet run --project host -- <scene>`
// starts one.
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static partial void RegisterDevScenes()
    {
        // A map with its rail and the camera that follows it; a formation of four placements over it.
        Engine.RegisterScene("FormationTester", () =>
        {
            Object.Instantiate(Prefab("Env_Beach"));
            DevCamera();
            FormationTester formation = New<FormationTester>("Formation");
            formation.m_Player = true;
            for (int i = 0; i < 4; i++)
                new GameObject("Character" + i).transform.SetParent(formation.transform, false);
        });
        // A hero model whose renderer takes the effect materials, and the button template the tester copies per effect.
        Engine.RegisterScene("StatusEffectTester", () =>
        {
            GameObject model = Object.Instantiate(Prefab("Char_Knight"));
            model.AddComponent<StatusEffects>().m_TargetRenderer = model.AddComponent<MeshRenderer>();
            StatusEffectTester tester = New<StatusEffectTester>("StatusEffectTester");
            tester.m_Tester = model;
            tester.m_ButtonParent = New<Canvas>("Buttons").transform;
            tester.m_Button = LabelledButton("Button", tester.m_ButtonParent);
            tester.m_Effects = new[] { new Material { name = "Frozen" }, new Material { name = "Poisoned" } };
        });
        Engine.RegisterScene("MovementTester", () =>
        {
            MovementTester mover = New<MovementTester>("Mover");
            mover.testSpeed = MovementTester.Speed.Enemy;
            mover.tetherDistance = 10f;
        });
        // The boss intro on the beach: the intro manager with its battle HUD, the camera, three heroes and the button sample.
        Engine.RegisterScene("IntroTestManager", () =>
        {
            IntroManager intro = New<IntroManager>("IntroManager");
            intro.m_BattleHUD = new GameObject("BattleHUD");
            Engine.LeaveEmpty(intro, "m_IntroTestPrefab");
            Engine.LeaveEmpty(intro, "m_Boss");
            DevCamera();
            IntroTestManager tester = New<IntroTestManager>("IntroTestManager");
            tester.m_TestButtonSample = LabelledButton("Sample", New<Canvas>("Buttons").transform).gameObject;
            tester.m_TestIntros = new[] { new IntroTestManager.IntroTest { m_MapBundlePath = "abm_env", m_MapPrefabName = "Env_Beach",
                m_BossPrefab = Prefab("Char_SandGolem"), m_IntroControllerPrefab = Resources.Load<IntroController>("IntroTest") } };
            tester.m_TestCharacters = new[] { Object.Instantiate(Prefab("Char_Knight")), Object.Instantiate(Prefab("Char_Druid")), Object.Instantiate(Prefab("Char_Mage")) };
            Engine.LeaveEmpty(tester, "m_Map");
            Engine.LeaveEmpty(tester, "m_Boss");
        });
        // One action that the scene starts, and does not start itself.
        Engine.RegisterScene("TestActionSceneManager", () =>
        {
            ActionController action = New<ActionController>("Action");
            action.autoStart = false;
            Set(New<TestActionSceneManager>("TestActionSceneManager"), "ac", action);
        });
        // A text that fades in and widens along its curves after half a second.
        Engine.RegisterScene("UIAnimatorTest", () =>
        {
            UIAnimatorTest animator = New<UIAnimatorTest>("UIAnimatorTest");
            Text text = Ui<Text>("Text", New<Canvas>("Canvas").transform);
            text.color = new Color(1f, 1f, 1f, 0f);
            animator.m_AnimationHandlers = new[] { new UIAnimatorTest.UIAnimationHandler { m_Delay = 0.5f, m_Text = text, m_RectTransform = text.rectTransform,
                m_AlphaCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f), m_ScaleXCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 2f) } };
        });
    }

    static void DevCamera()
    {
        GameObject camera = new GameObject("Main Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        camera.AddComponent<CameraMovementController>();
    }

    /// <summary>A button with its label, as the test scenes' button samples are.</summary>
    static Button LabelledButton(string name, Transform parent)
    {
        Button button = Ui<Button>(name, parent);
        Ui<Text>("Label", button.transform);
        return button;
    }
}
