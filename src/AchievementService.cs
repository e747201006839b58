/*
 * Turns game progress into platform achievements and reports them through Google Play Games using
 * Unity's Social API. Init builds Items from a TSV resource. Initialize subscribes to game values
 * and schedules sign-in on the first scene start. Each subscriber calls CheckForAchievements,
 * which appends newly met ids to the player's UnlockedAchievementIDs list. After sign-in, the
 * loaded platform achievements fill reportedAchievementIDs, StartCheckingForAchievements reports
 * unlocked ids the platform has not marked complete, and from then on it reports each id appended
 * to the list. CheckForAchievements reads Items, so Init must fill it before any subscriber fires,
 * and every subscription is tied to the root object.
 */
using Zenject;
using UniRx;
using GooglePlayGames;
using System.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class AchievementService :  IInitializable
{
    [Inject]
    GameService game;

    [Inject("Root")]
	GameObject root;

    [Inject] 
    PlayerXpRunner PlayerXp;
    
    [Inject] 
    UIState uiState;

    /// <summary>
    /// Platform achievement objects by id, filled from the loaded list; an id already present is
    /// kept, not replaced.
    /// </summary>
    public Dictionary< string, IAchievement > Achievements;
    /// <summary>
    /// Local definitions by id, read from the TSV; they supply the criteria in CheckForAchievements
    /// and decide which unlocked ids get reported.
    /// </summary>
    public Dictionary< string, RaksaAchievement > Items;
    /// <summary>
    /// Ids the platform already has, so the catch-up in StartCheckingForAchievements does not send
    /// them again.
    /// </summary>
    private List<string> reportedAchievementIDs = new List<string>();
    /// <summary>
    /// Reporting subscription, disposed and replaced on each call to StartCheckingForAchievements.
    /// </summary>
    private IDisposable unlockReports;

    /// <summary>
    /// Reads the str of each array element in order; a null object gives an empty list.
    /// </summary>
    public static List< string > JSONToAchievementIDs( JSONObject obj )
    {
        List< string > idList = new List< string >();
        if( obj != null )
        {
            for( int i = 0; i < obj.Count; ++i )
            {
                idList.Add( obj[ i ].str );
            }
        }
        return idList;
    }

    [PostInject]
    void Init()
    {
        Achievements = new Dictionary<string, IAchievement>();
        Items = new Dictionary<string, RaksaAchievement>();
        parse();
    }
    public void Initialize()
    {
        this.debug("Initialising AchievementService.");
        BindSubscribers();
        Auth();
    }

    private void parse()
    {
        // The first row is skipped as a header; column 2 gives the id and column 0 is parsed into
        // the achievement's data.
        var result = from a in
            TSVParser.parser.parseResource("achievements").Skip(1)
            select new RaksaAchievement(
                a[2],
                AchievementData.parseAchievement(a[0])
                );

        // ToDictionary throws if two rows share an id, so ids in the resource must be unique.
        Items = result.ToList().ToDictionary(
            (a) => a.id,
            (a) => a
            );
    }
    
    public void Auth()
    {
    	if(game.settings.DebugBuild)
    		PlayGamesPlatform.DebugLogEnabled = true;
        
        // Play Games is activated on the first scene start whatever the stored permission.
        game.SceneStarted.Take(1).Subscribe(_ => {PlayGamesPlatform.Activate();}).AddTo(root);

        // The filter sits before Take(1), so a scene start that fails the check does not use up
        // the attempt; sign-in is tried on the first one that passes.
        game.SceneStarted.Where(_ => ShouldTryAuthFromBoot()).Take(1).Subscribe(_ =>
        {
            this.debug("Authenticating to "+ Social.Active+".");
            Social.localUser.Authenticate(ProcessAuthentication);    
        }).AddTo(root);
       
    }

    /// <summary>
    /// Example: after a failed sign-in the version holds Application.version and permission is
    /// false, so this returns false and boot skips sign-in; a success or ShowAchievementsUI sets
    /// the version back to "none".
    /// </summary>
    private bool ShouldTryAuthFromBoot()
    {
        bool permission = game.Player.AchievementServicePermissionState;
        string version = game.Player.AchievementPermissionAskedVersion;
        bool versionReset = version == "none";

        if( permission || versionReset )
        {
            return true;
        }
        return false;
    }

    public void ProcessAuthentication( bool success )
    {
        if( success )
        {
            this.debug("Authenticated to "+ Social.Active + ". Checking achievements.");

            Social.LoadAchievements (ProcessLoadedAchievementsGooglePlay);

            game.Player.AchievementServicePermissionState = true;
            game.Player.AchievementPermissionAskedVersion = "none";
        }
        else
        {
            this.debug("Failed to authenticate to "+ Social.Active);
            game.Player.AchievementPermissionAskedVersion = Application.version;
        }
    }

    /// <summary>
    /// Only completed achievements count as reported here, so an unlocked id the platform shows as
    /// incomplete is sent again.
    /// </summary>
    void ProcessLoadedAchievementsGooglePlay (IAchievement[] achievements)
    {
        foreach( IAchievement achi in achievements )
        {
            if( achi.completed && !reportedAchievementIDs.Contains( achi.id ) )
            {
                reportedAchievementIDs.Add( achi.id );
            }
            if( !Achievements.ContainsKey( achi.id ) )
	        {
	            Achievements.Add(achi.id,achi);
	        }
        }
        StartCheckingForAchievements();
    }

    /// <summary>
    /// Marks every loaded id as reported whatever its completion, and adds a created achievement
    /// for each local definition the platform did not return.
    /// </summary>
    void ProcessLoadedAchievementsIOS (IAchievement[] achievements)
    {
        foreach( IAchievement achi in achievements )
        {
            if( !reportedAchievementIDs.Contains( achi.id ) )
            {
                reportedAchievementIDs.Add( achi.id );
            }
            if( !Achievements.ContainsKey( achi.id ) )
	        {
                Achievements.Add(achi.id,achi);
	        }
        }

        foreach( KeyValuePair< string,RaksaAchievement > achiElement in Items )
        {
            if( !( Achievements.ContainsKey( achiElement.Value.id )) )
	        {
                IAchievement a = Social.CreateAchievement();
                a.id = achiElement.Value.id;

                Achievements.Add(a.id,a);
	        }
        }
        StartCheckingForAchievements();
    }

    void StartCheckingForAchievements()
    {
        // Example: unlocked [a, b, c] and reported [b] give a and c, each sent only if Items
        // defines it.
        var difference = game.Player.UnlockedAchievementIDs.Except(reportedAchievementIDs);

        foreach( string id in difference )
        {
            AchievementData ad = getAchievementData(id);
            if( ad != null )
            {
                ReportProgress( id );
            }
        }
        // After that, each newly added id is taken as the last element of the list. A later
        // sign-in replaces the reporting of the one before.
        if( unlockReports != null )
            unlockReports.Dispose();
        // Where(count > 0) keeps an emptied list from reading index -1.
        unlockReports = game.Player.UnlockedAchievementIDs
            .ObserveCountChanged()
            .Where(count => count > 0)
            .Select(count => game.Player.UnlockedAchievementIDs[count-1])
            .Subscribe( (id) => ReportProgress( id.ToString() ))
            .AddTo(root);
    }

    private void BindSubscribers()
    {
        foreach(var lot in game.EconomyRunners){
            lot.Value.myState.ConstructionLevel.Subscribe(cLevel => CheckForAchievements(AchievementType.constructionPlanted, cLevel)).AddTo(root);

			lot.Value.myState.PowerLevel.Subscribe(pLevel => CheckForAchievements(AchievementType.powerPlanted, pLevel)).AddTo(root);
		
			lot.Value.myState.Active
				.Where(a => a)
				.Subscribe(_ => {
					// Only activations pass, and each one recounts every lot, so the value is the
					// current number of active lots, not a running total.
					var count = game.EconomyRunners.Values.Where(runner => runner.myState.Active.Value == true).Count();
					CheckForAchievements(AchievementType.unlockBlock, count);
				}).AddTo(root);
        }
		
		PlayerXp.PlayerLevel.Subscribe(level => CheckForAchievements(AchievementType.playerLevel, level)).AddTo(root);

        game.Player.LifetimeMoney.Subscribe(money => CheckForAchievements(AchievementType.cityEarnings, money)).AddTo(root);

        game.Player.BuildingsErected.Subscribe(erections => CheckForAchievements(AchievementType.unlockBlock, erections)).AddTo(root);
    }

    /// <summary>
    /// Every definition of the given type whose Criteria is at most value is appended once; with
    /// criteria 10 and 50 and value 20, only the first is added. Appending fires the reporting
    /// subscription once it exists.
    /// </summary>
    public void CheckForAchievements( AchievementType t, Big.BigDouble value ) 
    {
    	foreach (var item in Items)
    	{
    			var achievement = item.Value;
    			if(achievement.Data.AchiType == t && value >= achievement.Data.Criteria )
    			if (!game.Player.UnlockedAchievementIDs.Contains(achievement.id))
					game.Player.UnlockedAchievementIDs.Add(achievement.id);

    	}
    }

    /// <summary>
    /// Progress 100 marks the achievement complete. Without sign-in nothing is sent, and the id
    /// waits for the catch-up at the next sign-in.
    /// </summary>
    public void ReportProgress( string id )
    {
        if( Social.localUser.authenticated ) 
        { 
            Social.ReportProgress( id, 100, ProcessReportProgress );
        }
    }

    void ProcessReportProgress (bool success)
    {
        if( success )
        {
            this.debug("Achievement reported succesfully");
        }
        else
        {
            this.debug("Failed to report achievement.");
        }
    }

    public AchievementData getAchievementData(string id){

    	if (Items.ContainsKey(id))
    		return Items[id].Data;
    	
    	return null;
    }

    public void ShowLeaderboard()
    {
            Social.ShowLeaderboardUI();
    }

    public void ShowAchievementsUI()
    {
        // When signed out, the stored permission and version are reset before signing in; a
        // successful sign-in loads achievements but does not open the UI.
        if( !Social.localUser.authenticated )
        {
            game.Player.AchievementServicePermissionState = false;
            game.Player.AchievementPermissionAskedVersion = "none";
            Social.localUser.Authenticate ( ProcessAuthentication );
       }
       else
       {
            Social.ShowAchievementsUI();
        }
    }

    public void Logout ()
    {
        PlayGamesPlatform.Instance.SignOut();
        game.Player.AchievementServicePermissionState = false;
    }

    public void ResetAchievements()
    {
    }

}
