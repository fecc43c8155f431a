/*
 * Lifts a Vector2 or Vector3 to a Vector3 that keeps x and y and takes the given z, so (1,
 * 2).WithZ(5) gives (1, 2, 5); a Vector3's old z is dropped.
 */
using UnityEngine;

//-----------------------------------------------------------------------------
public static class ExtentionsVector
{
    //-------------------------------------------------------------------------
    public static Vector3 WithZ( this Vector2 v, float z )
    {
        return new Vector3(v.x, v.y, z);
    }

    //-------------------------------------------------------------------------
    public static Vector3 WithZ( this Vector3 v, float z )
    {
        return new Vector3(v.x, v.y, z);
    }
}
