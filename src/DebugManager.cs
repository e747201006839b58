/*
 * Debug-menu handlers that edit the injected player state directly. They grant gold, love, gems,
 * suitcases and a global-multiplier booster, delete the save files, raise lot and building levels,
 * step or skip tutorials, and switch the language. The debug button is shown only when the
 * settings mark a debug build. Each bulk lot or building edit records the open menu and writes it
 * back on the next frame. Saving a changed language and resetting the save both reload the "Main"
 * scene.
 */
using System;
using UnityEngine;
using Zenject;
using Big;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UniRx;
using System.Linq;

public class DebugManager : MonoBehaviour
{
    [Inject] SaveLoad                   m_IO;
    [Inject] PlayerData                 player;
    [Inject] GameService                game;
    [Inject] RewardService              rewardService;
    [Inject] PlayerGoalsRunner          goalsRunner;
    [Inject] TutorialRunner             tutorialRunner;
    [Inject] AchievementService         achis;
    [Inject] FacebookService            facebookService;
    public GameObject                   DebugButton;
    public Image                        ProfilePic;
    public Dropdown                     LanguageDropdown;
    public GameObject                   ResetAchisButton;
    [Inject] GameSettings               gameSettings;
    [Inject] GameService                gameService;
    [Inject] UIState                    uiState;

    /// <summary>
    /// Runs after Zenject has filled the injected fields, so gameSettings is set before the
    /// button's visibility is read from it.
    /// </summary>
    [PostInject]
    void Init()
    {
        DebugButton.SetActive(gameSettings.DebugBuild);
    }

//*****************************************************************************//
    #region Init
//*****************************************************************************//
    void Start()
    {
        // If the saved language matches no option text, FindIndex yields -1, and that value is
        // what gets assigned.
        int index;
        // A null or empty saved language falls back to the last option in the list.
        if (game.Player.Language != null && game.Player.Language != String.Empty) index = LanguageDropdown.options.FindIndex(od => od.text == game.Player.Language);
        else index = LanguageDropdown.options.Count - 1;

        LanguageDropdown.value = index;
        ResetAchisButton.SetActive(false);
    }
    #endregion
//*****************************************************************************//
    #region User Actions
//*****************************************************************************//
    public void LanguageDropDownChanged()
    {
        // The caption "Default" becomes null, so ChangeLanguage stores no language; any other
        // caption is stored as it is.
        string lang = LanguageDropdown.captionText.text == "Default" ? null : LanguageDropdown.captionText.text;
        ChangeLanguage(lang);
    }
    #endregion
//*****************************************************************************//
    #region Reset
//*****************************************************************************//
    //Get money and gems
    public void AddMoney(long times)    
    {
        // At 1000 gold, times 2 adds 2 × max(50, 4000) = 8000; at zero gold the floor of 50
        // applies.
        game.AddFundsGold( (BigDouble)times * BigDouble.Max( 50, player.Money.Value * 4 )); 
    }

    public void AddLove(long times)    
    {
        // Each call adds times × the larger of 50 and four times the current love.
        game.AddFundsLove( (BigDouble)times * BigDouble.Max( 50, player.Love.Value * 4 )); 
    }

    public void AddGems(long times)
    {
        // Each call adds, e.g., 1 × max(50, 100×1.3) = 130 at 100 gems; the long cast truncates
        // the fraction.
        game.AddFundsGems((long)(times * Mathf.Max(50f, player.Gems.Value * 1.3f)), "DebugMenu");
    }

    public void AddSuitcase(int amount)    
    {
        game.AddSuitcase(amount);
    }

    /// <summary>
    /// Passes a multiplyGlobal reward of amount 3 as DEBUG income; RewardService replaces a
    /// multiplier of exactly 1 with 3 and otherwise adds 3.
    /// </summary>
    public void AddGlobalMultiplier()
    {
        Reward r = new Reward();
        r.Type = RewardType.multiplyGlobal;
        r.Amount = 3.0f;
        rewardService.AddBoosterReward(r, IncomeType.DEBUG);
    }

    /// <summary>
    /// The files are deleted before the logout and the scene reload, so the reloaded "Main" scene
    /// no longer finds them.
    /// </summary>
    public void ResetSave() 
    { 
        ResetSaveGame(); 
        facebookService.Logout();
        SceneManager.LoadScene("Main"); 
    }
    public void ResetSaveGame() 
    { 
        // Both deletes share one try block, so if the first one throws, the backup file is left in
        // place; File.Delete does not throw for a missing file.
        try 
        {
            System.IO.File.Delete(SaveLoad.PrivateDirPrefix() + Application.persistentDataPath + "/saveGame.idl");
            System.IO.File.Delete(SaveLoad.PrivateDirPrefix() + Application.persistentDataPath + "/saveGameBak.idl");
            Debuggable.debug(this, "Save resetted.");
        }
        catch(Exception e) 
        {
            Debuggable.debug(this, "Caught exception: " + e.Message + " while removing save game.");
        }
    }
    #endregion Reset
//*****************************************************************************//
    #region Open All Plots
//*****************************************************************************//
    public void OpenAllPlots()
    {
        // Every lot is lifted to construction level 1 at least, and its building to level 1 at
        // least; higher levels are kept.
        player.CityState.ForEach(lot =>
        {
            lot.ConstructionLevel.Value = Math.Max(lot.ConstructionLevel.Value, 1);

            var bs = player.BuildingStates.Find(b => b.Building == lot.Building.Value);
            bs.Level.Value = System.Math.Max(1, bs.Level.Value);
        });

        // Records the open menu now and assigns the same value back one frame later through
        // Observable.NextFrame.
        var menu = uiState.MenuOpen.Value;
        Observable.NextFrame().Subscribe(_ =>
        {
            uiState.MenuOpen.Value = menu;
        });
    }
     
    public void SkipTutorial()
    {
        tutorialRunner.SkipAllTutorials();
    }

    public void SkipOneTutorial()
    {
        tutorialRunner.NextTutorialGoal();
    }

    public void ConstructAll(long amount)
    {
        player.CityState.ForEach(lot =>
        {
            // A lot at level 0 is unlocked through the economy runner for its block spot instead
            // of being raised, so one call either unlocks a lot or adds to it; level 2 with amount
            // 5 becomes 7.
            if (lot.ConstructionLevel.Value == 0)
                gameService.EconomyRunners[lot.BlockSpot].UnlockLot();
            else
                lot.ConstructionLevel.Value += amount;
        });

        var menu = uiState.MenuOpen.Value;
        Observable.NextFrame().Subscribe(_ =>
        {
            uiState.MenuOpen.Value = menu;
        });
    }

    public void PowerAll(long amount)
    {
        player.CityState.ForEach(lot =>
        {
            // Adds amount with no floor or cap, so a negative amount lowers the power level.
            lot.PowerLevel.Value += amount;
        });

        var menu = uiState.MenuOpen.Value;
        Observable.NextFrame().Subscribe(_ =>
        {
            uiState.MenuOpen.Value = menu;
        });
    }

    public void BuildingLevelsAll(long amount)
    {
        player.BuildingStates.ForEach(bs =>
        {
            // The cast keeps only the low 32 bits of amount.
            bs.Level.Value += (int) amount;
        });

        var menu = uiState.MenuOpen.Value;
        Observable.NextFrame().Subscribe(_ =>
        {
            uiState.MenuOpen.Value = menu;
        });
    }
    #endregion
    
    public void ChangeLanguage(string lang)
    {
        // Choosing the current language does nothing; a new value is saved before the reload, so
        // the reloaded scene can read it.
        if(lang != game.Player.Language)
        {
            game.Player.Language = lang;
            m_IO.Save(game.Player, "change_Language");
            SceneManager.LoadScene("Main");
        }
    }
    public void ResetAchievements()
    {
        achis.ResetAchievements();
    }
}
