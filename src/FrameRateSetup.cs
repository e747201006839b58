/*
 * Sets Unity's target frame rate from the inspector value at start, and to 30 or 60 on request.
 */
using UnityEngine;

public class FrameRateSetup : MonoBehaviour 
{
    public int FrameRate;

	void Start () 
	{
	    Application.targetFrameRate = FrameRate;
	}
	
    public void SetFrameRate30() => Application.targetFrameRate = 30;
    public void SetFrameRate60() => Application.targetFrameRate = 60;
}
