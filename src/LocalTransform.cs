using UnityEngine;

/// <summary>
/// A position and rotation moved along a rail without a scene object.
/// </summary>
public class LocalTransform
{
    public Vector3 mPosition;
    public Quaternion mRotation = Quaternion.identity;

    public LocalTransform()
    {
    }

    public LocalTransform(Vector3 position, Quaternion rotation)
    {
        mPosition = position;
        mRotation = rotation;
    }

    public Vector3 mForward
    {
        get { return mRotation * Vector3.forward; }
    }
}
