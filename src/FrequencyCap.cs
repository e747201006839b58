/*
 * Simple data holders. A cooldown is paired with a cap size, and that cap is in turn paired with a
 * starting minute value.
 */
using System;
using UnityEngine;

public class FrequencyCap
{
    /// <summary>
    /// The cap size is a long rather than an int.
    /// </summary>
    public TimeSpan coolDown;
    public long capSize;
    
    public FrequencyCap(TimeSpan _coolDown, long _capSize)
    {
        coolDown = _coolDown;        
        capSize = _capSize;        
    }
}

public class FrequencyCapOfStartingMinute
{
    /// <summary>
    /// Starting minute stored as a long next to the cap it goes with.
    /// </summary>
    public long startingMinute;
    public FrequencyCap frequencyCap;
    
    public FrequencyCapOfStartingMinute(long _startingMinute, FrequencyCap _frequencyCap)
    {
        startingMinute = _startingMinute;   
        frequencyCap = _frequencyCap;
    }
}
