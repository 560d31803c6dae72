/*
 * Shows status effect materials by appending them to a renderer's material list and fading their
 * colour in and out. Callers get an int handle from ApplyEffect and later pulse or end the effect
 * with it; several handles can share one material, matched by instance id. The list is ordered
 * most recent first, and applying or pulsing one effect fades every other applied one out. Each
 * frame, Update drives the fades, frees the renderer slot of each fully faded material, and drops
 * an entry once no handle holds it.
 */
using UnityEngine;
using System.Collections.Generic;
using Core;


public class StatusEffects : MonoBehaviour
{
    public Renderer m_TargetRenderer;
        
    private List<EffectMaterial> m_StatusEffectStack = new List<EffectMaterial>();

    /// <summary>
    /// State of one effect material: the handles that hold it, the renderer slot it occupies (-1
    /// when not applied), and a fade state with an optional pulse layered on top of Active.
    /// </summary>
    private class EffectMaterial
    {
        private static readonly float FADE_DURATION = 0.45f;
        private static readonly float PULSE_DURATION = 1.0f;
        private static readonly float PULSE_SCALER = 2.0f;

        private Material m_Material;
        public List<int> m_Handles = new List<int>();
        public int m_ActiveMaterialIndex = -1;

        private enum State { InActive, Active, FadingIn, FadingOut }

        private State m_State = State.InActive;
        private float m_Timer = 0;
        private bool m_Pulsing = false;

        public EffectMaterial(Material material)
        {
            m_Material = material;
        }

        public Material GetMaterial()
        {
            return m_Material;
        }

        public int GetID()
        {
            if(m_Material == null)
            {
                return 0;
            }
            else
            {
                return m_Material.GetInstanceID();
            }
        }

        public bool IsReadyForCleanUp()
        {
            // True when the material is applied but fully faded out, so its renderer slot can be
            // freed. The entry itself may stay if handles remain, as after HideAllEffects.
            return m_ActiveMaterialIndex >= 0 && m_State == State.InActive;
        }

        public bool IsReadyForRemoval()
        {
            return m_Handles.Count <= 0 && m_State == State.InActive;
        }

        public void FadeIn(Renderer targetRenderer)
        {
            if (targetRenderer == null)
                return;

            // ApplyMaterial must give the entry a slot first; without one there is nothing to
            // fade.
            if (m_ActiveMaterialIndex < 0)
            {
                return;
            }

            if (m_Material == null)
            {
                return;
            }

            if (m_State == State.Active || m_State == State.FadingIn)
            {
                return;
            }

            if(m_State == State.FadingOut)
            {
                // Resumes from the current alpha instead of restarting. With a material alpha of
                // 0.8 and a shown alpha of 0.4, the timer starts at 0.45 * 0.5 = 0.225, halfway
                // through the fade.
                m_Timer = FADE_DURATION * Mathf.Clamp01(targetRenderer.materials[m_ActiveMaterialIndex].color.a / m_Material.color.a);
            }

            m_State = State.FadingIn;
            m_Pulsing = false;
        }

        public void FadeOut(Renderer targetRenderer)
        {
            if (targetRenderer == null)
                return;

            if (m_ActiveMaterialIndex < 0)
            {
                return;
            }

            if (m_Material == null)
            {
                return;
            }

            if (m_State == State.InActive || m_State == State.FadingOut)
            {
                return;
            }

            if(m_State == State.FadingIn || m_Pulsing)
            {
                // Works like FadeIn in reverse: a shown alpha of 0.6 against 0.8 starts the timer
                // at 0.45 * 0.25 = 0.1125. After a pulse the shown alpha can exceed the
                // material's, because the pulse doubles all colour channels, and then the timer
                // starts negative.
                m_Timer = FADE_DURATION * (1 - (targetRenderer.materials[m_ActiveMaterialIndex].color.a / m_Material.color.a));
            }
            
            m_State = State.FadingOut;
            m_Pulsing = false;
        }

        public void Pulse(Renderer targetRenderer)
        {

            if (m_ActiveMaterialIndex < 0)
            {
                Debug.LogError("StatusEffects.EffectMaterial.Pulse: Cannot pulse an unapplied material.");
                return;
            }

            if (m_State == State.InActive || m_State == State.FadingOut)
            {
                // A hidden or fading effect is first faded back in. The pulse then waits, since
                // Update runs it only once the state is Active.
                FadeIn(targetRenderer);
            }

            m_Pulsing = true;
        }

        public void Update(Renderer targetRenderer)
        {
            // Works on the material instance in its renderer slot, so the source material keeps
            // the target colour. Returns early when the slot is outside the renderer's current
            // list.
            if (m_ActiveMaterialIndex < 0 || m_ActiveMaterialIndex >= targetRenderer.materials.Length)
                return;

            Material actualMaterial = targetRenderer.materials[m_ActiveMaterialIndex];
            if (actualMaterial == null)
                return;

            if (m_Material == null)
                return;

            if (m_State == State.FadingIn)
            {
                m_Timer += Time.deltaTime;
                float delta = Mathf.Clamp01(m_Timer / FADE_DURATION);
                actualMaterial.color = Color.Lerp(Util.NewColor(m_Material.color, 0), m_Material.color, delta);

                if (m_Timer > FADE_DURATION)
                {
                    m_State = State.Active;
                    m_Timer = 0;
                }
            }
            else if(m_State == State.FadingOut)
            {
                m_Timer += Time.deltaTime;
                // Min is used instead of Clamp01 so a negative start from FadeOut is kept.
                // LerpUnclamped then begins the fade from the brighter pulse colour instead of
                // jumping back to the base colour.
                float delta = Mathf.Min(m_Timer / FADE_DURATION, 1);
                actualMaterial.color = Color.LerpUnclamped(m_Material.color, Util.NewColor(m_Material.color, 0), delta);

                if(m_Timer > FADE_DURATION)
                {
                    m_State = State.InActive;
                    m_Timer = 0;
                }
            }
            else if(m_Pulsing)
            {
                m_Timer += Time.deltaTime;
                // Rises from 0 to 1 and back down. At 0.25 s the value is 1 - |0.5 - 1| = 0.5; it
                // peaks at 0.5 s, where the colour reaches twice the material's.
                float pulseAmount = 1 - Mathf.Abs(Mathf.Clamp01(m_Timer / PULSE_DURATION) * 2 - 1);
                actualMaterial.color = Color.Lerp(m_Material.color, m_Material.color * PULSE_SCALER, pulseAmount);

                if(m_Timer > PULSE_DURATION)
                {
                    m_Pulsing = false;
                    m_Timer = 0;
                }
            }
        }
    }

    //Public API

    public static int ApplyEffect(GameObject target, Material effectMaterial)
    {
        // Gives -1 when the target has no StatusEffects component below it. The other static
        // wrappers do nothing in that case.
        StatusEffects effects = target.GetComponentInChildren<StatusEffects>();
        if (effects == null)
        {
            return -1;
        }
        else
        {
            return effects.ApplyEffect(effectMaterial);
        }
    }

    public static void PulseEffect(GameObject target, int effectHandle)
    {
        StatusEffects effects = target.GetComponentInChildren<StatusEffects>();
        if (effects == null)
        {
            return;
        }
        effects.PulseEffect(effectHandle);
    }

    public static void EndEffect(GameObject target, int effectHandle)
    {
        StatusEffects effects = target.GetComponentInChildren<StatusEffects>();
        if (effects == null)
        {
            return;
        }
        effects.EndEffect(effectHandle);
    }

    public static void ClearEffects(GameObject target)
    {
        StatusEffects effects = target.GetComponentInChildren<StatusEffects>();
        if (effects == null)
        {
            return;
        }
        effects.EndAllEffects();
    }

    public static void HideEffects(GameObject target)
    {
        StatusEffects effects = target.GetComponentInChildren<StatusEffects>();
        if (effects == null)
        {
            return;
        }
        effects.HideAllEffects();
    }

    public static void TransferEffects(GameObject fromGameObject, GameObject toGameObject)
    {
        StatusEffects fromEffects = fromGameObject.GetComponentInChildren<StatusEffects>();
        StatusEffects toEffects = toGameObject.GetComponentInChildren<StatusEffects>();
        if (fromEffects == null || toEffects == null)
        {
            return;
        }
        // Walks from the back so the reinserts, which go to the front, rebuild the same order on
        // the target. Each held handle is carried over as is, so callers' handles stay valid.
        for (int i = 0; i < fromEffects.m_StatusEffectStack.Count; ++i)
        {
            int stackIndex = fromEffects.m_StatusEffectStack.Count - 1 - i;
            EffectMaterial fromEffect = fromEffects.m_StatusEffectStack[stackIndex];
            foreach (int handle in fromEffect.m_Handles.ToArray())
            {
                toEffects.ApplyEffect(fromEffect.GetMaterial(), handle);
            }
        }
    }

    //Private functions

    private void Update()
    {
        // Cleanup runs before the removal check, so a finished entry gives up its renderer slot
        // before it leaves the list. The --i stops the next entry from being skipped after a
        // removal.
        for(int i = 0; i < m_StatusEffectStack.Count; ++i)
        {
            m_StatusEffectStack[i].Update(m_TargetRenderer);
            if(m_StatusEffectStack[i].IsReadyForCleanUp())
            {
                CleanUpMaterial(m_StatusEffectStack[i]);
            }
            if(m_StatusEffectStack[i].IsReadyForRemoval())
            {
                m_StatusEffectStack.RemoveAt(i);
                --i;
            }
        }
    }

    /// <summary>
    /// Gives one more than the largest handle in use, or 0 when none are held. With handles 0 and 2
    /// held it gives 3, and ended handles can be issued again.
    /// </summary>
    private int GetHandle()
    {
        int handle = 0;
        foreach(EffectMaterial material in m_StatusEffectStack)
        {
            foreach(int cur_handle in material.m_Handles)
            {
                if(cur_handle >= handle)
                {
                    handle = cur_handle + 1;
                }
            }
        }
        return handle;
    }

    private int ApplyEffect(Material material, int handle = -1)
    {
        // Entries are matched by instance id, so applying the same material twice adds a second
        // handle to one entry and uses one renderer slot. New entries go to the front.
        EffectMaterial effectMat = m_StatusEffectStack.Find(x => x.GetID() == material.GetInstanceID());
        if(effectMat == null)
        {
            effectMat = new EffectMaterial(material);
            m_StatusEffectStack.Insert(0, effectMat);
        }

        int effectHandle = handle < 0 ? GetHandle() : handle;
        effectMat.m_Handles.Add(effectHandle);
        // ApplyMaterial must run before FadeIn, which ignores entries without a slot.
        ApplyMaterial(effectMat);
        effectMat.FadeIn(m_TargetRenderer);
        foreach (EffectMaterial otherEffectMat in m_StatusEffectStack)
        {
            if(otherEffectMat.m_ActiveMaterialIndex >= 0 && otherEffectMat.GetID() != effectMat.GetID())
            {
                otherEffectMat.FadeOut(m_TargetRenderer);
            }
        }

        return effectHandle;
    }

    private void PulseEffect(int effectHandle)
    {
        EffectMaterial pulsedEffect = m_StatusEffectStack.Find(x => x.m_Handles.Contains(effectHandle));
        if(pulsedEffect == null)
        {
            return;
        }

        m_StatusEffectStack.Remove(pulsedEffect);
        m_StatusEffectStack.Insert(0, pulsedEffect);
        ApplyMaterial(pulsedEffect);
        pulsedEffect.Pulse(m_TargetRenderer);
        foreach (EffectMaterial otherEffectMat in m_StatusEffectStack)
        {
            if (otherEffectMat.m_ActiveMaterialIndex >= 0 && otherEffectMat.GetID() != pulsedEffect.GetID())
            {
                otherEffectMat.FadeOut(m_TargetRenderer);
            }
        }
    }

    private void EndEffect(int effectHandle)
    {
        EffectMaterial effectMat = m_StatusEffectStack.Find(x => x.m_Handles.Contains(effectHandle));
        if (effectMat == null)
        {
            return;
        }

        // While other handles hold the same material it keeps showing; only the last handle's end
        // fades it out.
        effectMat.m_Handles.Remove(effectHandle);

        if(effectMat.m_Handles.Count <= 0)
        {
            effectMat.FadeOut(m_TargetRenderer);
            // Brings back the front-most entry that still has handles, which is the one most
            // recently applied or pulsed. The ended entry has no handles left and is passed over.
            for (int i = 0; i < m_StatusEffectStack.Count; ++i)
            {
                if (m_StatusEffectStack[i].m_Handles.Count > 0)
                {
                    ApplyMaterial(m_StatusEffectStack[i]);
                    m_StatusEffectStack[i].FadeIn(m_TargetRenderer);
                    break;
                }
            }
        }
    }

    private void EndAllEffects()
    {
        foreach(EffectMaterial effectMat in m_StatusEffectStack)
        {
            // Clearing the handles lets Update remove each entry once it has faded. HideAllEffects
            // keeps the handles, so a later pulse can show those effects again.
            effectMat.m_Handles.Clear();
            effectMat.FadeOut(m_TargetRenderer);
        }
    }

    private void HideAllEffects()
    {
        foreach(EffectMaterial effectMat in m_StatusEffectStack)
        {
            effectMat.FadeOut(m_TargetRenderer);
        }
    }

    private void ApplyMaterial(EffectMaterial materialToApply)
    {
        if(m_TargetRenderer == null)
        {
            Debug.LogError("StatusEffects.ApplyMaterial: Null target renderer on " + gameObject.name + ".", gameObject);
            return;
        }

        if(materialToApply.m_ActiveMaterialIndex >= 0)
        {
            return;
        }

        // Renderer.materials hands back a copy, so the grown array must be assigned back. With one
        // base material, the effect lands at index 1.
        Material[] newMaterials = m_TargetRenderer.materials;
        System.Array.Resize(ref newMaterials, newMaterials.Length + 1);
        newMaterials[newMaterials.Length - 1] = materialToApply.GetMaterial();
        m_TargetRenderer.materials = newMaterials;
        materialToApply.m_ActiveMaterialIndex = newMaterials.Length - 1;
    }

    private void CleanUpMaterial(EffectMaterial materialToCleanUp)
    {
        if(m_TargetRenderer == null)
        {
            Debug.LogError("StatusEffects.CleanUpMaterial: Null target renderer on " + gameObject.name + ".", gameObject);
            return;
        }

        if(materialToCleanUp.m_ActiveMaterialIndex < 0)
        {
            return;
        }

        Material[] newMaterials = m_TargetRenderer.materials;
        // Shifts the later materials down one place, and the other entries' slots above the
        // removed one are then decremented to match. With [base, A, B], removing A leaves B at
        // index 1.
        for(int i = materialToCleanUp.m_ActiveMaterialIndex; i < m_TargetRenderer.materials.Length - 1; ++i)
        {
            newMaterials[i] = m_TargetRenderer.materials[i + 1];
        }
        System.Array.Resize(ref newMaterials, newMaterials.Length - 1);
        m_TargetRenderer.materials = newMaterials;

        foreach (EffectMaterial otherEffectMat in m_StatusEffectStack)
        {
            if (otherEffectMat.m_ActiveMaterialIndex > materialToCleanUp.m_ActiveMaterialIndex)
            {
                otherEffectMat.m_ActiveMaterialIndex--;
            }
        }

        materialToCleanUp.m_ActiveMaterialIndex = -1;
    }
}
