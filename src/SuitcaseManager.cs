/*
 * Keeps the open button's interactivity, the badge count and the badge's visibility tied to the
 * player's unopened suitcase count, and starts an opening sequence on request.
 */
using Zenject;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class SuitcaseManager : MonoBehaviour
{
	[Inject]
	SuitcaseRunner sRunner;
	[Inject]
	PlayerData player;
	[SerializeField]
	private Button OpenSuitcaseButton;
	[SerializeField]
	private Text SuitcaseAmountBadgeText;
    [SerializeField]
    private GameObject SuitcaseAmountBadgeGameObject;

	void Start()
	{
        player.UnopenedSuitcases.Subscribe(count => OpenSuitcaseButton.interactable = count > 0).AddTo(this);
        player.UnopenedSuitcases.SubscribeToText(SuitcaseAmountBadgeText).AddTo(this);
        player.UnopenedSuitcases.Subscribe(count => SuitcaseAmountBadgeGameObject.SetActive((count > 0))).AddTo(this);
		
	}

	public void Open()
	{
		// Nothing runs when no suitcases are unopened, since the else pairs with the inner if; a
		// lifetime count of zero selects the tutorial sequence.
		if (player.UnopenedSuitcases.Value > 0)
			if (player.LifetimeSuitcases.Value == 0)
				sRunner.StartOpeningSequenceTutorial();
			else
				sRunner.StartOpeningSequenceNormal();
	}
} 
