/*
 * Bounds check for List<T>: an index is valid from 0 up to Count minus one, so -1 and Count both
 * fail.
 */
using System.Collections.Generic;

//-----------------------------------------------------------------------------
public static class ExtentionsList
{
    //-------------------------------------------------------------------------
    public static bool IsIndexValid<T>( this List<T> list, int index )
    {
        return index >= 0 && index < list.Count;
    }
}
