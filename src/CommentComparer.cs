/*
 * Orders comments for List.Sort: lower priority first and, at equal priority, more time left
 * first, so the highest priority comment with the least time left ends up last.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CommentComparer : IComparer<Comment>
{
    public CommentComparer() {}
    public int Compare(Comment x, Comment y)
    {
        if( x.GetPriority() > y.GetPriority() )
        {
            return 1;
        }
        else if( x.GetPriority() < y.GetPriority() )
        {
            return -1;
        }
        else if( x.TimeLeft < y.TimeLeft )
        {
            return 1;
        }
        else if( x.TimeLeft > y.TimeLeft )
        {
            return -1;
        }
        return 0;
    }
}
