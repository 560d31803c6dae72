/*
 * Ends a mark by firing the Death trigger on its FX animator, then delays the base cleanup by an
 * extra 0.8 seconds so the animation has time to play.
 */
using UnityEngine;

public class MarkEffect : Effect
{
    /// <summary>
    /// Hashed once, so each cleanup does not hash the trigger name again.
    /// </summary>
    private static readonly int ANIMATOR_TRIGGER_DEATH = Animator.StringToHash("Death");

    public MarkEffect()
    {
    }

    public override void CleanUp(float delay = 0)
    {
        if (effectFXGameObject != null)
        {
            // The true argument makes the search include inactive children.
            Animator animator = effectFXGameObject.GetComponentInChildren<Animator>(true);
            if (animator != null)
            {
                animator.SetTrigger(ANIMATOR_TRIGGER_DEATH);
            }
            else
            {
                Debug.LogError("MarkEffect.CleanUp: No animator exists on " + effectFXGameObject.name + ".", this.effectFXGameObject);
            }
        }
        else
        {
            Debug.LogError("MarkEffect.CleanUp: Effect FX object is null.");
        }

        // Reached on every path, after any error is logged, so a missing FX object or animator
        // never skips the cleanup.
        base.CleanUp(delay + 0.8f);
    }
}
