/*
 * Extension helpers for logging through Unity's Debug.Log and for naming a GameObject by its place
 * in the hierarchy. Each log line carries a timestamp, the caller's type name and its hash code.
 */
using System;
using UnityEngine;

public static class Debuggable
{
    public static void debug(this object context, string line, Exception e)
    {
        Debug.Log( DateTime.Now.ToString("dd.MM HH:mm:ss.fff") + " " + context.GetType().Name + " (" + context.GetHashCode() + "): " + line + ". Exception: " + e );
    }

    public static void debug(this object context, string line)
    {
		Debug.Log( DateTime.Now.ToString("dd.MM HH:mm:ss.fff") + " " + context.GetType().Name + " (" + context.GetHashCode() + "): " + line );
    }

    public static void debugTMP(this object context, string line)
	{
		// Adds the frame count and a long separator ahead of the usual prefix.
		Debug.Log( Time.frameCount + @" ------------------------------------------------------------------------------- " + DateTime.Now.ToString("dd.MM HH:mm:ss.fff") + " " + context.GetType().Name + " (" + context.GetHashCode() + "): " + line );
	}

    /// <summary>
    /// Recurses up to the root, prepending each parent's name: Sign under Lot under City passes
    /// "Sign" and then "Lot.Sign" upward and returns "City.Lot.Sign"; a root object returns its own
    /// name.
    /// </summary>
    public static string path(this GameObject go, string leaf = "")
    {
        Transform parent = go.transform.parent;
        
        string my_leaf = go.name + (leaf != String.Empty ? "." + leaf : String.Empty)  ;

        if (parent != null)
        {
            return parent.gameObject.path(my_leaf);
        }
        else
        {
            return my_leaf;
        }
    }
}
