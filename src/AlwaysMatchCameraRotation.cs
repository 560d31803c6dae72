/*
 * Copies the camera's rotation onto the object every frame and once on enable, using the main
 * camera when none is assigned.
 */
using UnityEngine;


public class AlwaysMatchCameraRotation : MonoBehaviour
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
            base.transform.rotation = this.m_Camera.transform.rotation;
        }
    }
    #endregion

    #region Instance variables
    public Camera m_Camera;
    #endregion
}
