/*
 * Links the construct and power toggles to UIState.MenuOpen in both directions. A click opens that
 * toggle's menu, or closes it if the toggle is now off, and each toggle's state is then reset from
 * MenuOpen.
 */
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Zenject;

public class PlantingTogglingManager : MonoBehaviour
{

    [Inject] private GameService game;
    [Inject] private PlayerData player;
    [Inject] private UIState uiState;

    public Toggle ConstructToggle;
    public Toggle PowerToggle;
    public ToggleGroup PlantingGroup;

    [PostInject]
    void Init()
    {
        // Reads isOn after the click, so clicking a toggle that is already on yields Menu.Closed.
        var toggles = ConstructToggle.OnPointerClickAsObservable().Select(_ => ConstructToggle.isOn ? Menu.Construct : Menu.Closed)
                      .Merge(PowerToggle.OnPointerClickAsObservable().Select(_ => PowerToggle.isOn ? Menu.Power : Menu.Closed))
                      .TakeUntilDestroy(this);


        toggles.Subscribe(m => uiState.MenuOpen.Value = m);
           
			// Opening any other menu, or closing the current one, turns both toggles off, because
			// each is on only while MenuOpen equals its own menu.
			updateToggleState(PowerToggle, Menu.Power);
			updateToggleState(ConstructToggle, Menu.Construct);


    }

	void updateToggleState(Toggle toggle, Menu menu)
	{
		uiState.MenuOpen.Select(m => m == menu)
			            .Subscribe(isOn => toggle.isOn = isOn)
						.AddTo(this);
	}

}
