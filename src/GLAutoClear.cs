/*
 * Before this camera renders, clears only the depth buffer, leaving colour untouched.
 */
using UnityEngine;

public class GLAutoClear : MonoBehaviour
{
    void OnPreRender()
    {
        GL.Clear(true, false, Color.red);
    }
}
