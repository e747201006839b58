/*
 * Keeps each toggle interactable only while the runner's visual level reaches its rank, and passes
 * popup and link actions on.
 */
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class ZaltatiaPopupManager : MonoBehaviour {
    
	[Inject] private ZaltatiaRunner zaltatia;

    public Toggle[] Toggles;

    [PostInject] private void Init() { 
        // Toggles[0] unlocks at level 1, Toggles[2] at level 3.
        for (var i = 0; i < Toggles.Length; ++i)
            bindToggleInteractable(i + 1, Toggles[i]); 
    }

    private void bindToggleInteractable(int toggleLevel, Toggle toggle) => 
        zaltatia.VisualLevel.Select(l => l >= toggleLevel).SubscribeToInteractable(toggle).AddTo(this);

    public void PopupOpened() => zaltatia.PopupOpened();
    public void OpenLink(string url) => XPromoPlugin.openURL(url);
}
