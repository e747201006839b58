/*
 * When Escape is released and gifting is not blocking, invokes the onClick listeners of this
 * object's Button.
 */
using UnityEngine;
using Zenject;

public class AndroidBackButtonMailbox : MonoBehaviour
{
    [Inject]
    GiftingService gifting;

    void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            if (!gifting.BlockingState.Value)
                gameObject.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        }
    }
}
