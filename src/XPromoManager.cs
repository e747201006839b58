/*
 * Chooses the cross-promotion content from the configured promoted app: FARMAWAY gets its own
 * popup and button, and anything else falls back to the MOREGAMES content. DoCrossPromo opens the
 * promoted app when it is found on the device and otherwise opens the cross-promo menu. The
 * remaining methods hand the promoted app or the Facebook page setting to XPromoPlugin.
 */
using UnityEngine;
using Zenject;


public class XPromoManager : MonoBehaviour {

    [Inject]
    GameService game;

    [Inject]
    UIState uiState;

    public GameObject FARMAWAYPopupContent;
    public GameObject FARMAWAYButonContent;
    public GameObject MOREGAMESPopupContent;
    public GameObject MOREGAMESButonContent;

    // Use this for initialization
    [PostInject]
    void Init () {
        setupXPromo();
    }

    public void setupXPromo()
    {
        if (XPromoPlugin.isAppSupported(game.settings.XPromotedApp))
        {
            string appToCheckFor = game.settings.XPromotedApp;
            // Only the exact string FARMAWAY switches the content; a supported app with any other
            // name falls through to MOREGAMES.
            if (appToCheckFor != null && appToCheckFor == "FARMAWAY")
            {
                FARMAWAYPopupContent.SetActive(true);
                FARMAWAYButonContent.SetActive(true);
                return;
            }
        }
        else
        {
            Debug.Log("App not supported in fpgeneral/XpromoPlugin.cs, using MOREGAMES as default");
        }
        // MOREGAMES CASE AND ERROR CASES
        MOREGAMESPopupContent.SetActive(true);
        MOREGAMESButonContent.SetActive(true);
    }

	void Start()
    {
	    
	}

    public void DoCrossPromo() {
        if (XPromoPlugin.checkForExternalApp(game.settings.XPromotedApp))
        {
            XPromoPlugin.openAppOnDevice(game.settings.XPromotedApp);
        } else
        {
            uiState.MenuOpen.Value = Menu.CrossPromo;
        }
    }

    public void GotoStoreForXPromoGame()
    {
        XPromoPlugin.openAppOnDevice(game.settings.XPromotedApp);
    }

    public void GotoFBPage()
    {
        XPromoPlugin.openURL(game.settings.FacebookPage);
    }

}
