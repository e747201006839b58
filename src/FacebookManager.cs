/*
 * Drives the Facebook parts of the HUD from the injected FacebookService and PlayerData: the login
 * and population buttons, the friend count and profit boost texts, and two social cars showing
 * random friends. Start wires all the reactive bindings, each disposed with this component's
 * object. A login started from a named button is recorded in LoginButtonClickedFrom, and once the
 * service reports a login the matching menu opens. From the population menu this also compares the
 * cloud save's originator with the player's to flag a sync conflict. ChangeProfilePic picks a
 * friend for a car and swaps its picture texture, destroying the previous texture a frame before
 * loading the new one.
 */
using System;
using System.Linq;
using System.IO;
using Zenject;
using Big;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

public class FacebookManager : MonoBehaviour
{
    [Inject]
    private FacebookService fb;
    
    [Inject]
    private PlayerData player;
    
    [Inject]
    private UIState uiState;
    
    [Inject]
    private LocalizationService loc;
    
    [Inject]
    private CloudSaveManager cloudSaveManager;
    
	public GameObject FacebookLoginButton;
	public GameObject PopulationButton;
	public Text CurrentPopulationAmount;
    public Text CurrentProfitBoostAmount;
    public Text HUDPopulationAmount;
    
    /// <summary>
    /// Name of the button that started a login; "CloudSync", "MailboxPopup" and "Population" choose
    /// the menu opened after it.
    /// </summary>
    public ReactiveProperty<string> LoginButtonClickedFrom = new ReactiveProperty<string>();

	/// <summary>
	/// Friend id picked for each car, index 0 and 1, empty until one is picked.
	/// </summary>
	private List<string> m_currentSocialCarIDs = new List<string>(){string.Empty ,string.Empty};
    
    private static readonly System.Random random = new System.Random();
    
    /// <summary>
    /// The texture each car shows, kept so it can be destroyed before the next one is loaded.
    /// </summary>
    private Texture2D m_profilePicTex1 = null;
    private Texture2D m_profilePicTex2 = null;
    
    public GameObject SocialCar1;
    public GameObject SocialCar2;

	void Start () 
	{
	    fb.IsLoggedToFacebook.Subscribe( 
	        logged => 
	        {
	            FacebookLoginButton.SetActive( !logged );
	            PopulationButton.SetActive( logged );
	        }).AddTo(this);

        player.FriendsInvited.SubscribeToText(CurrentPopulationAmount).AddTo(this);
        // The bonus is a multiplier: 1.25 becomes 0.25 and formats as "25%".
        fb.CurrentProfitBonus
            .Select(bonus => bonus - 1f)
            .Select(bonusPercentage => bonusPercentage.ToString("0.##%"))
            .SubscribeToText(CurrentProfitBoostAmount)
            .AddTo(this);
	         
        player.FriendsInvited.SubscribeToText(HUDPopulationAmount).AddTo(this);
        
        // ObserveCountChanged(true) emits the current count at once, so the cars get a value
        // without waiting for the list to change. The first car needs one friend in the city and
        // the second needs two, and the second appears later because of its longer frame delay.
        fb.IsLoggedToFacebook
            .CombineLatest(fb.FriendsInTheCity.ObserveCountChanged(true), (logged, count) => count <= 0 ? false : logged)
            .DelayFrame(5)
	        .Subscribe(showCar1 => SocialCar1.SetActive(showCar1)).AddTo(this);

	    fb.IsLoggedToFacebook
	        .CombineLatest(fb.FriendsInTheCity.ObserveCountChanged(true), (logged, count) => count <= 1 ? false : logged)
	        .DelayFrame(150)
	        .Subscribe(showCar2 => SocialCar2.SetActive(showCar2)).AddTo(this);
	    
	    // Switch waits for the login to complete before routing the menu, for the latest click
	    // only, and uses the button that was recorded as the source. Skip(1) drops the empty value
	    // held before any click.
	    LoginButtonClickedFrom
	        .Skip(1)
	        .Select(_ => fb.IsLoggedToFacebook).Switch()
            .Where(logged => logged)
	        .Subscribe(_ => 
	        {
                if( LoginButtonClickedFrom.Value == "CloudSync" )
                {
                    // Closes menus and opens the popup only if it is not already the open menu.
                    if( uiState.MenuOpen.Value != Menu.CloudSyncPopup )
		            {
		                uiState.CloseMenus( "Opened_"+ LoginButtonClickedFrom.Value );
		                uiState.MenuOpen.Value = Menu.CloudSyncPopup;
		            }
	            }
	            else
	            {
	                // Other sources always close menus; a source other than MailboxPopup or
	                // Population opens nothing.
	                uiState.CloseMenus( "Opened_"+ LoginButtonClickedFrom.Value );
	                if( LoginButtonClickedFrom.Value == "MailboxPopup" )
	                {
	                    uiState.MenuOpen.Value = Menu.MailboxPopup;
	                }
	                else if( LoginButtonClickedFrom.Value == "Population" )
	                {
	                    uiState.MenuOpen.Value = Menu.Population;
	                    CheckCloudSyncOnConnect();
	                }
	            }
	        }).AddTo(this);
	}

    /// <summary>
    /// A cloud save written by another originator sets CloudSyncConflict.
    /// </summary>
    private void CheckCloudSyncOnConnect()
    {
        cloudSaveManager.GetCloudSavedGame( player, PlayerData.CloudSaveOffsetAdjuster )
	    .CatchIgnore( ( SaveFileVersionException dve ) => { cloudSaveManager.ShowForceUpdateDialog(); } )//User needs to update the app and won't get to the cloud sync
        .CatchIgnore((System.Exception e2) => {})//User can't watch the cloud save, but that's fine.
		.Subscribe( cloudSave => 
		{
		    if( cloudSave.originatorId != player.originatorId )
		    {
		        player.CloudSyncConflict.Value = true ;
		    }
		}) .AddTo(this);
    }

    public void SetLoginButtonClicked( string button ) => LoginButtonClickedFrom.Value = button;

    public void Login()
    {
	    fb.Login( "LoginButton" );
	}

    public void Logout()
    {
	    fb.Logout();
	}

	public void Apprequest()
    {
        string message = loc.Text("CODE.Facebook.AddedFriendToCity.Text");
        string title = loc.Text("FacebookConnectPopup.title.Text");
        
        fb.SendAppRequestFriendSelector( message, title );
	}
    
    /// <summary>
    /// The picture is loaded only for an id present in player.FBPlayers.
    /// </summary>
    public void ChangeProfilePic( Image im, int carIndex )
    {
        string fbID = GetRandomNewFBIDForCar( carIndex );
        this.debug("got fbID "+fbID);
	    if( player.FBPlayers.ContainsKey( fbID ) )
        {
	        LoadProfilePictureForID( fbID, im, carIndex );
    	}
   }

   /// <summary>
   /// Candidates are friends in the city not on either car, chosen uniformly. Example: friends A, B
   /// and C with cars on A and empty give B or C. With no candidate the car keeps its current id,
   /// which may be empty.
   /// </summary>
   private string GetRandomNewFBIDForCar( int carIndex )
   {
   	    if( carIndex > m_currentSocialCarIDs.Count )
        {
        	return string.Empty;
   	    }

	    var difference = fb.FriendsInTheCity.Except(m_currentSocialCarIDs);

	    var newCandidates = new List<string>();
	    newCandidates.AddRange(difference);
        if( newCandidates.Count > 0 )
        {
            int randomNumber = random.Next( 0, newCandidates.Count );
            string newCandidate = newCandidates[ randomNumber ];

            m_currentSocialCarIDs[ carIndex ] = newCandidate;

        }
        return m_currentSocialCarIDs[ carIndex ];
    }
    
    private void LoadProfilePictureForID( string id, Image im, int carIndex )
    {
        // Car 0 uses the first texture and any other index uses the second.
        var tex = carIndex != 0 ? m_profilePicTex2 : m_profilePicTex1;
        if( tex != null )
        {
            DestroyTextureAndLoadNextFrame( id, im, tex, carIndex );
        }
        else
        {
            LoadProfilePicture( id, im, carIndex );
        }
    }
    
    private void LoadProfilePicture( string id, Image im, int carIndex )
    {
        // Only a texture of exactly 120 by 120 is applied, and any other size leaves the sprite
        // unchanged. The new texture is kept in the car's field, so the next change destroys it.
        var tex = SaveLoad.LoadPNGAsTexture2D( id+".png", 120, 120 );
        if( carIndex != 0 )
            m_profilePicTex2 = tex;
        else
            m_profilePicTex1 = tex;
        if( tex != null )
        {
            if( tex.height == 120 && tex.width == 120 )
            {
                im.sprite = Sprite.Create( tex, new Rect( 0, 0, 120, 120 ), new Vector2( 0.5f, 0.5f ) );
            }
        }
    }
    
    /// <summary>
    /// Unity destroys objects at the end of the frame, and the new picture is loaded on the next
    /// one.
    /// </summary>
    private void DestroyTextureAndLoadNextFrame( string id, Image im, Texture2D tex, int carIndex )
    {
        Destroy( tex );
        Observable.NextFrame().Subscribe(_ => LoadProfilePicture( id, im, carIndex )).AddTo(this);
        
    }
}
