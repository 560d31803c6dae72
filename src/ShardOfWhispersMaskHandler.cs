/*
 * Moves masks between their rest spots and a character's face bone. Callers write the wanted type
 * into m_SetMaskType. Update notices the change, fires the out and in animator triggers, and over
 * m_AnimationDuration carries the new mask along an arc onto the face while the old one travels
 * back. Between switches Update snaps the worn mask to the face bone every frame. Start must cache
 * rest positions, arc directions and animators before the first switch, and the gizmos preview
 * each arc in the editor.
 */
using UnityEngine;
using Core;




public class ShardOfWhispersMaskHandler : MonoBehaviour
{
    public static readonly int ANIMATOR_TRIGGER_MASKIN = Animator.StringToHash("maskIn");
    public static readonly int ANIMATOR_TRIGGER_MASKOUT = Animator.StringToHash("maskOut");


    //---Inspector Fields---
    [SerializeField] private Transform m_FaceBone;

    [SerializeField] private AnimationCurve m_AnimateInCurve;
    [SerializeField] private AnimationCurve m_AnimateOutCurve;

    /// <summary>
    /// Indexed by SoWMaskType cast to int. Every other per-mask array is sized and indexed the same
    /// way.
    /// </summary>
    [EnumList(typeof(SoWMaskType))]
    [SerializeField] private Transform[] m_MaskRoots = new Transform[0];

    [SerializeField] private float m_ArcHeight = 1;
    [SerializeField] private float m_ArcApex = 1.3f;
    /// <summary>
    /// Height, in this object's local space, of the point that arc directions are measured from
    /// (see CalculateArcNormal).
    /// </summary>
    [SerializeField] private float m_ArcFocusHeight;

    [SerializeField] private float m_AnimationDuration = 1;


    //---Private---
    private Animator[] m_MaskAnimators;

    private Vector3[] m_OriginPositions;
    private Vector3[] m_ArcNormals;

    private bool m_SwitchingMasks;
    private float m_Timer;
    private SoWMaskType m_CurrentMaskType = SoWMaskType.None;
    private SoWMaskType m_PreviousType = SoWMaskType.None;


    //---Public---
    public SoWMaskType m_SetMaskType = SoWMaskType.None;




   //--------------------------------------------------------------------------------//
    public bool IsSwitchingMasks()
    {
        // Also reports true while a new type has been requested but not yet picked up by Update,
        // so a caller waiting on it does not stop before the switch starts.
        return m_SwitchingMasks || m_SetMaskType != m_CurrentMaskType;
    }

   //--------------------------------------------------------------------------------//
    private Vector3 CalculateArcNormal(int index)
    {
        // Gives the direction in the XY plane from the point (0, m_ArcFocusHeight) to the root's
        // local position, with z dropped. With the root at (0.3, 1.4, 0.1) and a focus height of 1
        // this is (0.3, 0.4, 0), normalised to (0.6, 0.8, 0).
        return new Vector3(m_MaskRoots[index].localPosition.x, m_MaskRoots[index].localPosition.y - m_ArcFocusHeight, 0).normalized;
    }

   //--------------------------------------------------------------------------------//
    private void StartMaskSwitchAnimation()
    {
        m_PreviousType = m_CurrentMaskType;
        m_CurrentMaskType = m_SetMaskType;

        // The index checks skip any type whose integer value is negative, so no trigger is sent
        // for it.
        int prevMask = (int)m_PreviousType;
        if(prevMask >= 0 && m_MaskAnimators[prevMask] != null)
        {
            m_MaskAnimators[prevMask].SetTrigger(ANIMATOR_TRIGGER_MASKOUT);
        }

        int curMask = (int)m_CurrentMaskType;
        if(curMask >= 0 && m_MaskAnimators[curMask] != null)
        {
            m_MaskAnimators[curMask].SetTrigger(ANIMATOR_TRIGGER_MASKIN);
        }

        m_SwitchingMasks = true;
        m_Timer = 0;
    }

   //--------------------------------------------------------------------------------//
    private void SetCurrentMaskOrientation()
    {
        int curMask = (int)m_CurrentMaskType;
        m_MaskRoots[curMask].position = m_FaceBone.position;
        m_MaskRoots[curMask].rotation = m_FaceBone.rotation;
    }

   //--------------------------------------------------------------------------------//
    private void AnimateMaskOrientation(SoWMaskType maskType, float delta, bool reverse)
    {
        int maskIndex = (int)maskType;
        Vector3 originPos = transform.TransformPoint(m_OriginPositions[maskIndex]);
        Vector3 arcNormal = transform.TransformVector(m_ArcNormals[maskIndex]);
        // Going forward, the mask runs from rest to face with the given apex. Going in reverse,
        // the ends are swapped and the apex is mirrored to 1 - m_ArcApex. Rest values are stored
        // in local space and turned into world space here, so they follow this object as it moves.
        m_MaskRoots[maskIndex].position = Util.LerpArc3(reverse ? m_FaceBone.position : originPos, reverse ? originPos : m_FaceBone.position, arcNormal, m_ArcHeight, reverse ? 1 - m_ArcApex : m_ArcApex, delta);
        m_MaskRoots[maskIndex].rotation = Quaternion.Slerp(reverse ? m_FaceBone.rotation : transform.rotation, reverse ? transform.rotation : m_FaceBone.rotation, delta);
    }

   //--------------------------------------------------------------------------------//
    private void Start()
    {
        m_MaskAnimators = new Animator[m_MaskRoots.Length];
        for(int i = 0; i < m_MaskAnimators.Length - 1; ++i)
        {
            if(m_MaskRoots[i] == null)
            {
                Debug.LogError("ShardOfWhispersMaskHandler.Awake: " + ((SoWMaskType)i) + " mask root is null.");
            }
            else
            {
                m_MaskAnimators[i] = m_MaskRoots[i].GetComponentInChildren<Animator>(true);
                if(m_MaskAnimators[i] == null)
                {
                    Debug.LogError("ShardOfWhispersMaskHandler.Awake: " + ((SoWMaskType)i) + " mask has no animator.");
                }
            }
        }

        m_OriginPositions = new Vector3[m_MaskRoots.Length];
        m_ArcNormals = new Vector3[m_MaskRoots.Length];
        for (int i = 0; i < m_MaskRoots.Length; ++i)
        {
            if (m_MaskRoots[i] == null)
                continue;

            // Rest positions are cached only here, so moving a mask root afterwards does not
            // change where it returns to.
            m_OriginPositions[i] = m_MaskRoots[i].localPosition;
            m_ArcNormals[i] = CalculateArcNormal(i);
        }
    }

   //--------------------------------------------------------------------------------//
    private void Update()
    {
        // A new request is read only while no switch is running, so a type set mid-switch waits
        // until the current switch ends.
        if(!m_SwitchingMasks)
        {
            if (m_SetMaskType == m_CurrentMaskType)
            {
                if (m_CurrentMaskType != SoWMaskType.None)
                {
                    SetCurrentMaskOrientation();
                }
                return;
            }
            else
            {
                StartMaskSwitchAnimation();
            }
        }

        m_Timer += Time.deltaTime;
        // With a 1 second duration and a 0.25 second timer, the curves are sampled at 0.25. The
        // clamp holds delta at 1 on the last frames so both masks reach their ends.
        float delta = Mathf.Clamp01(m_Timer / m_AnimationDuration);
        if (m_CurrentMaskType != SoWMaskType.None)
            AnimateMaskOrientation(m_CurrentMaskType, m_AnimateInCurve.Evaluate(delta), false);

        if (m_PreviousType != SoWMaskType.None)
            AnimateMaskOrientation(m_PreviousType, m_AnimateOutCurve.Evaluate(delta), true);

        if (m_Timer > m_AnimationDuration)
        {
            m_SwitchingMasks = false;
        }
    }

   //--------------------------------------------------------------------------------//
    private void OnDrawGizmos()
    {
        // Runs in edit mode only. It draws 100 red lines per mask: the first from the root's
        // current spot, the rest along the arc from its rest position to the face bone.
        if(!Application.isPlaying)
        {
            Gizmos.color = Color.red;
            for (int i = 0; i < m_MaskRoots.Length; ++i)
            {
                if (m_MaskRoots[i] == null)
                    continue;

                Vector3 originPos = transform.TransformPoint(m_MaskRoots[i].localPosition);
                Vector3 arcNormal = transform.TransformVector(CalculateArcNormal(i));
                Vector3 lastPoint = m_MaskRoots[i].position;
                for(int j = 0; j < 100; ++j)
                {
                    Vector3 nextPoint = Util.LerpArc3(originPos, m_FaceBone.position, arcNormal, m_ArcHeight, m_ArcApex, m_AnimateOutCurve.Evaluate(j / 99.0f));
                    Gizmos.DrawLine(lastPoint, nextPoint);
                    lastPoint = nextPoint;
                }
            }
        }
    }
}
