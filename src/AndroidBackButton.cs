/*
 * Invokes the attached Button's click handlers whenever Escape, which is Android's back key, is
 * released.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;



public class AndroidBackButton : MonoBehaviour {

	 void Update () {
		if(Input.GetKeyUp(KeyCode.Escape))
		{
			gameObject.GetComponent<Button>().onClick.Invoke();
		}
	}
}
