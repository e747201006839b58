/*
 * Every frame, moves this object to the end of its parent's children.
 */
using UnityEngine;

public class SetAsLastSibling : MonoBehaviour {

    protected void Update() {
        transform.SetAsLastSibling();
    }
}
