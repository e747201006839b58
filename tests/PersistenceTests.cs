/*
 * Checks saving and loading of PlayerData through SaveLoad in a started Game's data folder, the
 * fallback from a damaged save to its backup and then to a new player, the shared config cache
 * over bundled resources, and session counting and play time across a pause.
 */
using System;
using System.IO;
using System.Linq;
using Big;
using UnityEngine;
using Xunit;

/// <summary>
/// Issue 8: the save and its backup, the config cache and the session clock, as the started game
/// holds them.
/// </summary>
public class PersistenceTests
{
	[Fact]
	public void ANewPlayerSavesAndLoadsBackThroughPlayerDataLoader()
	{
		var game = new Game();
		var player = game.Player;
		// A new player has the loader's fallbacks and a lot on every spot, the town hall built.
		Assert.Equal(1, player.LifetimeConstructed.Value);
		Assert.Equal(game.Get<GameSettings>().NormalSuitcaseInitialCoinCost, player.SuitcasePrice.Value);
		Assert.Equal(game.Get<Economies>().BuildingSpots.Count, player.CityState.Count);
		Assert.Single(player.CityState, l => l.ConstructionLevel.Value > 0);

		var lot = player.CityState.Last();
		lot.ConstructionLevel.Value = 3;
		lot.PowerLevel.Value = 2;
		// Large tick values and a BigDouble far past double's range check that longs and big
		// numbers come back exactly.
		lot.Started.Value = 638123456789012345L;
		lot.AccumulatedProfit.Value = BigDouble.create(2.5, 123);
		var building = player.BuildingStates.Last();
		building.Level.Value = 2;
		building.LifetimeLove.Value = BigDouble.create(7, 40);
		player.Money.Value = BigDouble.create(1.5, 300);
		player.Gems.Value = 42;
		player.Language = "German";
		player.AdsWatched.Add(new AdHistory { placement = AdPlacement.taxbreak, time = 638123456789012399L });
		game.Get<SaveLoad>().Save(player, "test");
		// The file on disk must not show the Money field name as plain text.
		Assert.DoesNotContain("Money", File.ReadAllText(Path.Combine(game.Data, "saveGame.idl")));

		var loaded = (PlayerData)game.Get<SaveLoad>().Load();
		Assert.Equal(player.playerId, loaded.playerId);
		Assert.Equal("test", loaded.LastSavedBy);
		// Save stamps the time it was made.
		Assert.Equal(game.Get<TimeService>().NowTicks(), loaded.LastSaved);
		Assert.Equal(BigDouble.create(1.5, 300), loaded.Money.Value);
		Assert.Equal(42, loaded.Gems.Value);
		Assert.Equal("German", loaded.Language);
		Assert.Equal(player.CityState.Count, loaded.CityState.Count);
		// Lots are matched by BlockSpot, so the check does not rely on the load keeping their
		// order.
		var loadedLot = loaded.CityState.Single(l => l.BlockSpot == lot.BlockSpot);
		Assert.Equal(3, loadedLot.ConstructionLevel.Value);
		Assert.Equal(2, loadedLot.PowerLevel.Value);
		Assert.Equal(638123456789012345L, loadedLot.Started.Value);
		Assert.Equal(BigDouble.create(2.5, 123), loadedLot.AccumulatedProfit.Value);
		var loadedBuilding = loaded.BuildingStates.Single(b => b.Building.id == building.Building.id);
		Assert.Equal(2, loadedBuilding.Level.Value);
		Assert.Equal(BigDouble.create(7, 40), loadedBuilding.LifetimeLove.Value);
		var ad = Assert.Single(loaded.AdsWatched);
		Assert.Equal(AdPlacement.taxbreak, ad.placement);
		Assert.Equal(638123456789012399L, ad.time);

		// A building that the data no longer holds is left out with the lot it stood on, and the
		// rest of the save loads.
		var old = (PlayerData)game.Get<PlayerDataLoader>().Create();
		var retired = new Building { id = "Bsns_Retired" };
		// A level-0 building is raised to 4, so its level surviving the load shows that only the
		// unknown building is dropped.
		var kept = old.BuildingStates.First(b => b.Level.Value == 0);
		kept.Level.Value = 4;
		old.BuildingStates.Add(new BuildingState { Building = retired });
		old.BuildingStates.Last().Level.Value = 2;
		old.CityState.Last().Building.Value = retired;
		old.CityState.Last().ConstructionLevel.Value = 3;
		game.Get<SaveLoad>().Save(old, "test");
		loaded = (PlayerData)game.Get<SaveLoad>().Load();
		Assert.Equal(old.BuildingStates.Count - 1, loaded.BuildingStates.Count);
		Assert.Equal(4, loaded.BuildingStates.Single(b => b.Building.id == kept.Building.id).Level.Value);
		Assert.Equal(0, loaded.CityState.Single(l => l.BlockSpot == old.CityState.Last().BlockSpot).ConstructionLevel.Value);
	}

	[Fact]
	public void ADamagedSaveLoadsTheBackupAndWithBothDamagedANewPlayer()
	{
		var game = new Game();
		var saveLoad = game.Get<SaveLoad>();
		var player = game.Player;
		player.Gems.Value = 7;
		saveLoad.Save(player, "test");
		// A write cut short leaves half a file.
		var save = Path.Combine(game.Data, "saveGame.idl");
		// Keeping the first 40 characters damages the main save while saveGameBak.idl is left as
		// Save wrote it, so Load must take the backup.
		File.WriteAllText(save, File.ReadAllText(save).Substring(0, 40));
		var fromBackup = (PlayerData)saveLoad.Load();
		Assert.Equal(player.playerId, fromBackup.playerId);
		Assert.Equal(7, fromBackup.Gems.Value);

		File.WriteAllText(Path.Combine(game.Data, "saveGameBak.idl"), "not a save");
		var fresh = (PlayerData)saveLoad.Load();
		// With both files unreadable, Load makes a new player with a new id and no gems.
		Assert.NotEqual(player.playerId, fresh.playerId);
		Assert.Equal(0, fresh.Gems.Value);
	}

	[Fact]
	public void TheConfigCacheIsSharedByEveryInstanceAndFallsBackToTheBundledData()
	{
		// A fresh folder means no cached text from earlier tests, so Get falls back to the bundled
		// resources.
		Engine.PersistentDataPath = Game.NewFolder();
		var cache = new StringCache();
		var bundled = Resources.Load<TextAsset>("Config/texts").text;
		Assert.Equal(bundled, cache.Get("Config/texts"));
		Assert.Equal(Resources.Load<TextAsset>("Settings").text, cache.Get("Settings"));
		Assert.Null(cache.Get("Config/no_such_table"));

		// TSVParser reads through its own instance.
		cache.Cache("Config/texts", "key\tEnglish\nGreeting\tHello");
		// Cached text overrides the bundled table, and the parser's separate instance still sees
		// it, so the cache is shared; the last row's second column is Hello.
		Assert.Equal("Hello", TSVParser.parser.parseResource("texts").Last()[1]);
		// Empty removes the cached text, and a new instance again reads the bundled data.
		cache.Empty();
		Assert.Equal(bundled, new StringCache().Get("Config/texts"));
	}

	[Fact]
	public void SessionsStartOnLaunchAndOnResumeAndSumThePlayTimeUpToEachSave()
	{
		var game = new Game();
		var player = game.Player;
		var session = game.Get<SessionService>();
		Assert.Equal(1, player.SessionNumber.Value);
		Assert.True(session.newUser.Value);

		var start = player.LastSessionStart.Value;
		// Sixty seconds of play, then an hour away: resuming starts session 2, and the pause's
		// save closes the first session's time, which must come to 60 s plus at most one second.
		game.Run("wait 60");
		// The pause saves.
		game.Run("away 3600");
		Assert.Equal(2, player.SessionNumber.Value);
		Assert.False(session.newUser.Value);
		Assert.Equal(player.LastSaved - start, player.SumOfPreviousSessionTimes.Value);
		Assert.InRange(TimeSpan.FromTicks(player.SumOfPreviousSessionTimes.Value).TotalSeconds, 60, 61);
		// The hour away counts as time since that save, with a tenth of a second of slack.
		Assert.InRange(TimeSpan.FromTicks(session.TicksSinceLastSave()).TotalSeconds, 3600, 3600.1);
	}
}
