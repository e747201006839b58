/*
 * Shared subject through which screen touches are published to subscribers.
 */
using UnityEngine;
using UniRx;

public class TouchDetector
{
    public Subject<bool> ScreenTouched = new Subject<bool>();
}
