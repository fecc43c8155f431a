/*
 * Reports a GameObject as paused when the time scale is zero or less; otherwise layer 5 objects
 * never pause and all others follow SystemTime.Paused.
 */
using UnityEngine;

//-----------------------------------------------------------------------------
public static class ExtentionsPause
{
    //-------------------------------------------------------------------------
    public static bool Paused( this GameObject obj )
    {
        if(Time.timeScale <= 0f)
            return true;

        if(obj.layer == 5)
            return false;

        return SystemTime.Paused;
    }
}
