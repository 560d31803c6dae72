/*
 * Turns taps and holds on battle characters into actions during the player's skill-selection
 * state. On press, SelectATarget raycasts into the scene and picks a character, preferring one
 * whose body collider was hit over one hit only through its input collider. A quick release on a
 * valid target reports the click to BattleManager. Holding past the hold duration, or pressing an
 * invalid target, fills a radial indicator and opens the more-info panel. While the indicator is
 * shown, moving the pointer outside its screen rectangle cancels the touch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;


public class TargetSelectionManager : MonoBehaviour
{
    #region Functions
    private BattleCharacter SelectATarget()
    {
        List<RaycastHit> characterRaycasts = new List<RaycastHit>();
        List<RaycastHit> inputOnlyRaycasts = new List<RaycastHit>();
        // LAYER_MASK 512 is bit 9, so only colliders on layer 9 are hit.
        RaycastHit[] hits = Physics.RaycastAll(Camera.main.ScreenPointToRay(Input.mousePosition), float.PositiveInfinity, TargetSelectionManager.LAYER_MASK);
        // Hits are split by which of the character's two colliders was struck; any other collider
        // is logged and ignored.
        for (int i = 0; i < hits.Length; i++)
        {
            RaycastHit hit = hits[i];
            BattleChar battleChar = hit.transform.GetComponentInParent<BattleChar>();
            if (battleChar == null)
            {
                Debug.LogError(string.Format("TargetSelectionManager.SelectATarget: Selectable object {0} does not have a BattleChar script on it.", hit.transform.name), hit.collider);
            }
            else if (battleChar.characterCollider.GetInstanceID() == hit.collider.GetInstanceID())
            {
                characterRaycasts.Add(hit);
            }
            else if (battleChar.inputCollider.GetInstanceID() == hit.collider.GetInstanceID())
            {
                inputOnlyRaycasts.Add(hit);
            }
            else
            {
                Debug.LogError(string.Format("TargetSelectionManager.SelectATarget: Selectable object {0} has a random collider on it.", hit.transform.name), hit.collider);
            }
        }
        float closestDistance = float.MaxValue;
        BattleCharacter battleCharacter = null;
        // Among body hits, living characters and dead ones marked valid qualify, and the nearest
        // one wins.
        foreach (RaycastHit characterHit in characterRaycasts)
        {
            BattleCharacter hitCharacter = characterHit.transform.GetComponentInParent<BattleCharacter>();
            if (hitCharacter == null)
            {
                Debug.LogError(string.Format("TargetSelectionManager.SelectATarget: Selectable object {0} does not have a BattleCharacter script on it.", characterHit.transform.name), characterHit.collider);
            }
            else if (hitCharacter.isValidTarget || !hitCharacter.character.isDead)
            {
                if (battleCharacter != null)
                {
                    if (characterHit.distance >= closestDistance)
                    {
                        continue;
                    }
                }
                closestDistance = characterHit.distance;
                battleCharacter = hitCharacter;
            }
        }
        // A body hit is returned at once, so input-only colliders are consulted only when no body
        // hit qualified.
        if (battleCharacter != null)
        {
            return battleCharacter;
        }
        // Input-only hits are considered only when the skill manager has a currently targeted
        // character; otherwise null is returned.
        if (BattleManager.Instance() == null)
        {
            return battleCharacter;
        }
        if (BattleManager.Instance().skillManager == null)
        {
            return battleCharacter;
        }
        if (BattleManager.Instance().skillManager.m_TargetedCharacter == null)
        {
            return battleCharacter;
        }
        BattleCharacter targetedCharacter = BattleManager.Instance().skillManager.m_TargetedCharacter;

        foreach (RaycastHit inputHit in inputOnlyRaycasts)
        {
            BattleCharacter inputCharacter = inputHit.transform.GetComponentInParent<BattleCharacter>();
            if (inputCharacter == null)
            {
                Debug.LogError(string.Format("TargetSelectionManager.SelectATarget: Selectable object {0} does not have a BattleCharacter script on it.", inputHit.transform.name), inputHit.collider);
            }
            else
            {
                if (!inputCharacter.isValidTarget && inputCharacter.character.isDead)
                {
                    continue;
                }
                // Once a pick exists, the already-targeted character is passed over, so a tap can
                // reach another character whose input collider overlaps it.
                if (battleCharacter != null && inputCharacter == targetedCharacter)
                {
                    continue;
                }
                // A valid pick is never replaced by an invalid one.
                if (battleCharacter != null && battleCharacter.isValidTarget && !inputCharacter.isValidTarget)
                {
                    continue;
                }
                // Otherwise a candidate replaces the pick when there is no pick yet, when it turns
                // an invalid pick into a valid one, when the pick is the targeted character, or
                // when it is nearer.
                if (battleCharacter == null || (!battleCharacter.isValidTarget && inputCharacter.isValidTarget) || battleCharacter == targetedCharacter || inputHit.distance < closestDistance)
                {
                    closestDistance = inputHit.distance;
                    battleCharacter = inputCharacter;
                }
            }
        }
        return battleCharacter;
    }

    /// <summary>
    /// Clears the selection and zoops the hold indicator out.
    /// </summary>
    private void EndTouch()
    {
        this.m_SelectedTarget = null;
        ZoopAnimation.StartZoop(this.m_HoldIndicator.gameObject, false, null);
    }

    private void Awake()
    {
        // The indicator starts hidden and is only zooped in during a hold.
        this.m_HoldIndicatorRectTransform = this.m_HoldIndicator.GetComponent<RectTransform>();
        this.m_HoldIndicator.gameObject.SetActive(false);
    }

    private void Update()
    {
        //Don't take input if there's a popup blocking this
        if (!TargetSelectionManager.s_AcceptInput ||
            PopupManager.Instance().IsPopupActive() ||
            BattleManager.GetCurrentState() != BattleManager.BattleState.PLAYER_SKILL_SELECTION ||
                (Camera.main == null))
        {
            return;
        }
        if (Input.GetMouseButtonDown(0) && !Core.UI.InterceptInputBehaviour.IgnoreInput(Input.mousePosition))
        {
            this.m_SelectedTarget = this.SelectATarget();
            if (this.m_SelectedTarget != null)
            {
                Skill selectedSkill = BattleManager.Instance().characterTurnManager.activeCharacter.selectedSkill;
                // Tapping an invalid enemy with a single-target skill shows the
                // must-target-protect error, but only when some possible target has a Taunt
                // effect.
                if (!this.m_SelectedTarget.isValidTarget && selectedSkill.targetType == SkillTargetType.Enemies && selectedSkill.numTargets == 1 && !this.m_SelectedTarget.isHeroTeam)
                {
                    bool anyEnemieHasProtect = BattleManager.Instance().possibleTargets.Any((BattleCharacter x) => x.character.GetEffectsOfType(EffectType.Taunt).Count > 0);
                    if (anyEnemieHasProtect)
                    {
                        BattleUIManager.Instance().ShowCombatInfoError(I2.Loc.ScriptLocalization.TXT_SCRIPTS_CombatInfo_MustTargetProtect);
                    }
                }
                // Validity is captured at press time and later decides whether the release counts
                // as a click.
                this.m_ValidTarget = this.m_SelectedTarget.isValidTarget;
                this.m_TouchTimer = 0f;
                // Dividing by the canvas scale converts the screen position into the indicator's
                // anchored units.
                this.m_HoldIndicatorRectTransform.anchoredPosition = Input.mousePosition / Core.Util.GetCanvasScale(this.m_HoldIndicatorRectTransform);
            }
        }
        if (this.m_SelectedTarget != null)
        {
            // While the indicator is visible, dragging the pointer out of its screen rectangle
            // cancels the touch without any click.
            if (this.m_HoldIndicatorRectTransform.gameObject.activeSelf)
            {
                Canvas rootCanvas = null;
                if (!Core.Util.ScreenRectForRectTransform(this.m_HoldIndicatorRectTransform, rootCanvas).Contains(Input.mousePosition))
                {
                    Core.Util.ScreenRectForRectTransform(this.m_HoldIndicatorRectTransform, rootCanvas);
                    this.EndTouch();
                    return;
                }
            }
            if (Input.GetMouseButton(0))
            {
                this.m_TouchTimer += Time.unscaledDeltaTime;
                // Invalid targets show the indicator at once; valid ones show it only after the
                // tap duration has passed.
                if (this.m_SelectedTarget != null && (this.m_TouchTimer > TargetSelectionManager.TAP_DURATION || !this.m_ValidTarget))
                {
                    if (!this.m_HoldIndicator.gameObject.activeSelf)
                    {
                        ZoopAnimation.StartZoop(this.m_HoldIndicator.gameObject, true, null);
                    }
                    // The fill goes from 0 to 1 over HOLD_DURATION: holding for 0.25 s fills half
                    // the ring, and past 0.5 s the info panel opens.
                    this.m_HoldIndicator.fillAmount = this.m_TouchTimer / TargetSelectionManager.HOLD_DURATION;
                    if (this.m_TouchTimer > TargetSelectionManager.HOLD_DURATION)
                    {
                        BattleUIManager.Instance().bottomPanel.ButtonShowMoreInfo(this.m_SelectedTarget);
                        this.EndTouch();
                        return;
                    }
                }
            }
            else
            {
                // A release counts as a click only if it came within 0.25 s and the target was
                // valid at press time; any release ends the touch.
                if (this.m_TouchTimer < TargetSelectionManager.TAP_DURATION && this.m_ValidTarget)
                {
                    BattleManager.Instance().charClicked(this.m_SelectedTarget);
                }
                this.EndTouch();
            }
        }
    }
    #endregion

    #region Instance variables
    public static readonly int LAYER_MASK = 512;
    private static readonly float TAP_DURATION = 0.25f;
    private static readonly float HOLD_DURATION = 0.5f;
    /// <summary>
    /// Public static switch; when it is false, Update ignores all input.
    /// </summary>
    public static bool s_AcceptInput = true;
    [SerializeField]
    private Image m_HoldIndicator;
    private BattleCharacter m_SelectedTarget;
    private RectTransform m_HoldIndicatorRectTransform;
    private bool m_ValidTarget;
    private float m_TouchTimer;
    #endregion
}
