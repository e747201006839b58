/*
 * Both methods set the shared menu state to the suitcase info menu, so they have the same effect.
 */
using UnityEngine;
using Zenject;

public class SuitcaseInfoManager : MonoBehaviour
{
	[Inject]
	UIState uiState;
	public GameObject SlotsContainer;
	public GameObject SlotPrefab;

	public void OpenNext()
	{
		uiState.MenuOpen.Value = Menu.SuitcaseInfo;
	}

	public void OpenInfoOrOpeningSequence()
	{
		uiState.MenuOpen.Value = Menu.SuitcaseInfo;
	}
}
