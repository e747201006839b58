/*
 * Wraps the Button's held-press observable, built from Curve, and re-raises each long amount it
 * emits through OnHold, so that listeners can be wired in the inspector.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using Big;
using UniRx;


/// <summary>
/// Extends a button with an event that fires repeatedly while it is held.
/// </summary>
[RequireComponent(typeof(Button))]
public class ButtonHold : MonoBehaviour
{


    public AnimationCurve Curve = AnimationCurve.Linear(0f, 2f, 1f, 100f);

    [System.Serializable]
    public class ButtonHoldEvent : UnityEvent<long> { }

    public ButtonHoldEvent OnHold = new ButtonHoldEvent();

    public void Awake()
    {
        // AddTo ties the subscription to this component, so it ends when this object is destroyed.
        GetComponent<Button>().OnButtonHeldAsObservable(Curve).Subscribe(amount => OnHold.Invoke(amount)).AddTo(this);
    }

}
