/*
 * Mirrors target's enable and disable events onto this object's active state until this object is
 * destroyed.
 */
using UnityEngine;
using UniRx;
using UniRx.Triggers;


public class EnableWhenTargetEnables : MonoBehaviour {

    public GameObject target;

    private void Awake()
    {
        target.OnEnableAsObservable().Select(_ => true).Merge(target.OnDisableAsObservable().Select(_=>false)).TakeUntilDestroy(gameObject).Subscribe(enabled => gameObject.SetActive(enabled)).AddTo(target);
    }
}
