/*
 * Turns the object about its vertical axis toward the camera every frame and once on enable, using
 * the main camera when none is assigned.
 */
using UnityEngine;


public class AlwaysFaceCamera : MonoBehaviour
{
    #region Functions
    private void OnEnable()
    {
        if (this.m_Camera == null)
        {
            this.m_Camera = Camera.main;
        }
        this.Update();
    }

    private void Update()
    {
        if (this.m_Camera != null)
        {
            Vector3 forward = this.m_Camera.transform.position - base.transform.position;
            // Flattening the direction keeps the object upright.
            forward.y = 0f;
            Quaternion rotation = Quaternion.LookRotation(forward);
            base.transform.rotation = rotation;
        }
    }
    #endregion

    #region Instance variables
    public Camera m_Camera;
    #endregion
}
