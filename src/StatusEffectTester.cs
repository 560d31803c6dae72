/*
 * Builds a panel of UI buttons for applying, pulsing and ending status effect materials on a
 * tester object, and can fade its renderers out and back in. Slot 0 of m_EffectIDs tracks the
 * random test and slot i+1 tracks material i, keeping the ID from StatusEffects.ApplyEffect for
 * later pulse and end calls. Start sizes that array, so it must run before any handler.
 */
using UnityEngine;
using UnityEngine.UI;

using System;
using System.Collections.Generic;

public class StatusEffectTester : MonoBehaviour
{
    public Button m_Button;
    public GameObject m_Tester;
    public Transform m_ButtonParent;

    public Material[] m_Effects = new Material[]{};

    private List<FadeBehaviour.FadeTarget> targs = new List<FadeBehaviour.FadeTarget>();
    private int[] m_EffectIDs = new int[]{};

    private void Start()
    {
        // One extra slot for the random test; every slot starts at -1 until an effect is applied
        // into it.
        m_EffectIDs = new int[m_Effects.Length+1];
        m_EffectIDs[0] = -1;

        // The template button itself becomes the random-test button; each clone calls
        // RemoveAllListeners before adding its own handler.
        m_Button.onClick.RemoveAllListeners();
        m_Button.onClick.AddListener(() => { TestRandomEffect(); });
        m_Button.transform.SetParent(m_ButtonParent);
        m_Button.GetComponentInChildren<Text>().text = "Test Rando";

        Button releaseEffect = Instantiate(m_Button);
        releaseEffect.onClick.RemoveAllListeners();
        releaseEffect.onClick.AddListener(() => { EndEffect(0); });
        releaseEffect.transform.SetParent(m_ButtonParent);
        releaseEffect.GetComponentInChildren<Text>().text = "End Rando";

        for (int i = 0; i < m_Effects.Length; ++i)
        {
            m_EffectIDs[i+1] = -1;

            // Captured per iteration so each lambda keeps its own slot, e.g. the first material
            // uses slot 1.
            int effectIndex = i+1;

            Button testEffect = Instantiate(m_Button);
            testEffect.onClick.RemoveAllListeners();
            testEffect.onClick.AddListener(() => { TestEffect(effectIndex); });
            testEffect.transform.SetParent(m_ButtonParent);
            testEffect.GetComponentInChildren<Text>().text = "Test " + i;

            Button testPulse = Instantiate(m_Button);
            testPulse.onClick.RemoveAllListeners();
            testPulse.onClick.AddListener(() => { PulseEffect(effectIndex); });
            testPulse.transform.SetParent(m_ButtonParent);
            testPulse.GetComponentInChildren<Text>().text = "Pulse " + i;

            Button releaseTest = Instantiate(m_Button);
            releaseTest.onClick.RemoveAllListeners();
            releaseTest.onClick.AddListener(() => { EndEffect(effectIndex); });
            releaseTest.transform.SetParent(m_ButtonParent);
            releaseTest.GetComponentInChildren<Text>().text = "End " + i;
        }
    }

    /// <summary>
    /// Rebuilds the target list with one entry per material of every child renderer, then starts
    /// the same fade on each.
    /// </summary>
    public void Fade()
    {
        targs.Clear();
		foreach (Renderer renderer in m_Tester.GetComponentsInChildren<Renderer>())
		{
			for (int i = 0; i < renderer.materials.Length; ++i)
			{
				targs.Add(new FadeBehaviour.FadeTarget(renderer, i, FadeBehaviour.DEFAULT_FADE_SHADER));
			}
		}
		
		foreach (FadeBehaviour.FadeTarget targ in targs)
		{
			targ.StartFade(new FadeBehaviour.FadeDetails(new Color(0.0f, 0.0f, 0.0f, 1.0f), new Color(0.0f, 0.0f, 0.0f, 0.0f), 0.0f, 1.0f, 1.0f), true);
		}
    }

    /// <summary>
    /// Acts only on the targets stored by the last Fade call; before any Fade the list is empty and
    /// nothing happens.
    /// </summary>
    public void UnFade()
    {
        foreach (FadeBehaviour.FadeTarget targ in targs)
        {
            targ.StartFade( targ.InstantiateReverseFade( new FadeBehaviour.FadeDetails(new Color(0.0f, 0.0f, 0.0f, 1.0f), new Color(0.0f, 0.0f, 0.0f, 0.0f), 0.0f, 1.0f, 1.0f) ), true);
        }
    }

    public void TestRandomEffect()
    {
        // Integer Random.Range excludes the upper bound, so any material index can be picked.
        int randomEffect = UnityEngine.Random.Range(0, m_Effects.Length);
        m_EffectIDs[0] = StatusEffects.ApplyEffect(m_Tester, m_Effects[randomEffect]);
    }

    public void TestEffect(int index)
    {
        m_EffectIDs[index] = StatusEffects.ApplyEffect(m_Tester, m_Effects[index-1]);
    }

    public void EndEffect(int index)
    {
        StatusEffects.EndEffect(m_Tester, m_EffectIDs[index]);
    }

    public void PulseEffect(int index)
    {
        StatusEffects.PulseEffect(m_Tester, m_EffectIDs[index]);
    }
}
