/*
 * Keeps one pooled turn marker and a growable pool of target markers, all cloned from a single
 * prefab, and places them on characters during battle. Awake creates the turn marker hidden;
 * addIndicator moves it onto whichever character is acting, and addTargetIndicators hides every
 * target marker before reusing as many as the current target list needs. Target markers are only
 * ever deactivated between uses, and are destroyed only by CleanUp, which also destroys the turn
 * marker.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CharIndicatorManager : MonoBehaviour
{
    public GameObject indicatorPrefab;

    /// <summary>
    /// Created once in Awake and reused for every turn; CleanUp destroys it and sets it to null.
    /// </summary>
    private GameObject turnIndicator;
    /// <summary>
    /// Pool of target markers; it grows to the largest target count seen and is only emptied by
    /// CleanUp.
    /// </summary>
    private List<GameObject> targetIndicators;
    private int count;

    /// <summary>
    /// The turn marker is created before the list so that hideTurnIndicator has an object to
    /// deactivate.
    /// </summary>
    void Awake()
    {
        instantiateTurnIndicator();
        hideTurnIndicator();
        targetIndicators = new List<GameObject>();
    }

    public void CleanUp()
    {
        if (turnIndicator != null)
        {
            Destroy(turnIndicator);
        }
        turnIndicator = null;

        foreach (GameObject o in targetIndicators)
        {
            if (o != null)
            {
                Destroy(o);
            }
        }
        targetIndicators.Clear();
    }

    /// <summary>
    /// Marker size is the collider radius plus 1.3, so a radius of 0.5 gives a uniform scale of
    /// 1.8. Hero markers are rotated by pi and enemy markers by 0.
    /// </summary>
    public void addIndicator(BattleCharacter c)
    {

        if (c.isHeroTeam)
        {
            turnIndicator.GetComponent<CharIndicator>().ShowHeroTurn(c.isHeroTeam);
        }
        else
        {
            turnIndicator.GetComponent<CharIndicator>().ShowEnemyTurn(c.isHeroTeam);
        }
        turnIndicator.transform.localScale = Vector3.one * (c.GetComponent<BattleChar>().characterCollider.radius + 1.3f);
        turnIndicator.transform.position = c.GetComponent<BattleChar>().transform.position;
        turnIndicator.GetComponent<CharIndicator>().SetRotation(c.isHeroTeam ? Mathf.PI : 0);
        turnIndicator.SetActive(true);
    }

    /// <summary>
    /// Chooses each marker's style by comparing unitID with targetedCharacter: the match gets the
    /// team's selected look. The other targets get the team's unselected look for area skills, or
    /// the plain unselected look for single-target skills. An empty target collection simply leaves
    /// every marker hidden.
    /// </summary>
    public void addTargetIndicators(ICollection<BattleCharacter> targets, Character character, BattleCharacter targetedCharacter, bool isAoe)
    {
        //Remove previous target indicators
        hideTargetIndicators();

        // Tops up the pool so that index j below never runs past the end. With 2 pooled markers
        // and 5 targets, 3 new ones are created.
        if (targets.Count > targetIndicators.Count)
        {
            int missingCount = targets.Count - targetIndicators.Count;
            for (int i = 0; i < missingCount; ++i)
            {
                instantiateTargetIndicator();

            }
        }
        int j = 0;
        foreach (BattleCharacter c in targets)
        {
            BattleChar charScript = c.GetComponent<BattleChar>();
            var targetIndicator = targetIndicators[j];
            // The acting character's marker gets an extra 0.5, so it draws around the turn marker,
            // whose scale uses the same radius plus 1.3.
            float characterOffset = c == BattleManager.Instance().characterTurnManager.activeCharacter ? 0.5f : 0.0f;
            targetIndicator.transform.localScale = Vector3.one * (charScript.characterCollider.radius + characterOffset + 1.3f);
            targetIndicator.transform.position = c.transform.position;

            if (c.character.unitID != targetedCharacter.character.unitID)
            {
                if (isAoe)
                {
                    if (c.isHeroTeam)
                    {
                        targetIndicator.GetComponent<CharIndicator>().ShowHeroUnselected(c.isHeroTeam);
                    }
                    else
                    {
                        targetIndicator.GetComponent<CharIndicator>().ShowEnemyUnselected(c.isHeroTeam);
                    }
                }
                else
                {
                    targetIndicator.GetComponent<CharIndicator>().ShowCharacterUnselected(c.isHeroTeam);
                }
            }
            else
            {
                if (c.isHeroTeam)
                {
                    targetIndicator.GetComponent<CharIndicator>().ShowHeroSelected(c.isHeroTeam);
                }
                else
                {
                    targetIndicator.GetComponent<CharIndicator>().ShowEnemySelected(c.isHeroTeam);
                    
                }
            }
            
            // The search includes inactive children, because pooled markers are still inactive at
            // this point.
            Billboard billboard = targetIndicator.GetComponentInChildren<Billboard>(true);
            billboard.m_Origin = c.transform;
            targetIndicator.name = "Target Indicator (" + c.gameObject.name + ")";

            float affinityMod = character.GetAffinityDamageModifier( c.character);
            // Without a midMarker the billboard keeps whatever offset and distance it already had,
            // possibly from an earlier target. Distance is the marker's local z times the larger
            // horizontal scale, so 0.8 at scale 1.5 gives 1.2.
            if (charScript.midMarker != null)
            {

                billboard.m_OffsetFromOrigin = c.transform.rotation *charScript.characterCollider.center;
                billboard.m_DistanceFromOrigin = charScript.midMarker.localPosition.z*Mathf.Max(c.transform.localScale.x, c.transform.localScale.z);
            }
            targetIndicator.SetActive(true);
            ++j;
        }
        ++count;
    }

    /// <summary>
    /// New pool entries start inactive and are only shown once addTargetIndicators positions them.
    /// </summary>
    private void instantiateTargetIndicator()
    {
        GameObject t = Instantiate(indicatorPrefab);
        t.name = "Test Target Indicator";
        t.SetActive(false);
        targetIndicators.Add(t);
    }

    /// <summary>
    /// Returns early if a turn marker already exists, so repeated calls never create a second one.
    /// </summary>
    private void instantiateTurnIndicator()
    {
        if (turnIndicator != null)
        {
            return;
        }
        turnIndicator = Instantiate(indicatorPrefab);
        turnIndicator.name = "Turn Indicator";
        turnIndicator.GetComponent<CharIndicator>().ShowHeroTurn(false);
    }

    public void hideTurnIndicator()
    {
        turnIndicator.SetActive(false);
    }

    /// <summary>
    /// The null check covers calls made before Awake has created the list.
    /// </summary>
    public void hideTargetIndicators()
    {
        if (targetIndicators == null)
        {
            return;
        }
        foreach (GameObject o in targetIndicators)
        {
            o.SetActive(false);
        }
    }
}
