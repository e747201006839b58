using System;
using System.IO;
using System.Linq;
using Big;
using UnityEngine;
using Xunit;
using Zenject;

/// <summary>
/// Issue 8: the save and its backup, the config cache and the session clock, with the classes
/// bound as MainDependencyInstaller binds them, in a save folder of the test's own.
/// </summary>
public class PersistenceTests
{
	readonly string dir = Path.Combine(Path.GetTempPath(), "persistence-" + Guid.NewGuid());

	DiContainer mainScene()
	{
		Engine.PersistentDataPath = dir;
		var c = new DiContainer();
		c.Bind<GameObject>("Root").ToInstance(new GameObject("Root"));
		single<EncryptorImpl>(c);
		c.Bind<GameSettings>().ToSingleFactory<GameSettingsFactory>();
		single<TimeService>(c);
		single<Economies>(c);
		single<BuildingStateLoader>(c);
		single<PlayerDataLoader>(c);
		single<UpgradeParser>(c);
		single<SuitCaseParser>(c);
		single<SessionService>(c);
		single<SaveLoad>(c);
		single<StringCache>(c);
		c.Bind<BaseData>().ToSingleFactory<PlayerDataFactory, PlayerData>();
		c.Bind<PlayerData>().ToSingleFactory<PlayerDataFactory>();
		return c;
	}

	static void single<T>(DiContainer c) where T : class { c.Bind<T>().ToSingle(); c.BindAllInterfacesToSingle<T>(); }

	[Fact]
	public void ANewPlayerSavesAndLoadsBackThroughPlayerDataLoader()
	{
		var scene = mainScene();
		var player = scene.Resolve<PlayerData>();
		// A new player has the loader's fallbacks and a lot on every spot, the town hall built.
		Assert.Equal(1, player.LifetimeConstructed.Value);
		Assert.Equal(scene.Resolve<GameSettings>().NormalSuitcaseInitialCoinCost, player.SuitcasePrice.Value);
		Assert.Equal(scene.Resolve<Economies>().BuildingSpots.Count, player.CityState.Count);
		Assert.Single(player.CityState, l => l.ConstructionLevel.Value > 0);

		var lot = player.CityState.Last();
		lot.ConstructionLevel.Value = 3;
		lot.PowerLevel.Value = 2;
		lot.Started.Value = 638123456789012345L;
		lot.AccumulatedProfit.Value = BigDouble.create(2.5, 123);
		var building = player.BuildingStates.Last();
		building.Level.Value = 2;
		building.LifetimeLove.Value = BigDouble.create(7, 40);
		player.Money.Value = BigDouble.create(1.5, 300);
		player.Gems.Value = 42;
		player.Language = "German";
		player.AdsWatched.Add(new AdHistory { placement = AdPlacement.taxbreak, time = 638123456789012399L });
		Engine.Run(1);
		scene.Resolve<SaveLoad>().Save(player, "test");
		Assert.DoesNotContain("Money", File.ReadAllText(Path.Combine(dir, "saveGame.idl")));

		var loaded = mainScene().Resolve<PlayerData>();
		Assert.Equal(player.playerId, loaded.playerId);
		Assert.Equal("test", loaded.LastSavedBy);
		// Save stamps the time it was made, a second after the player was.
		Assert.InRange(TimeSpan.FromTicks(loaded.LastSaved - loaded.InstallTime).TotalSeconds, 0.9, 1.1);
		Assert.Equal(BigDouble.create(1.5, 300), loaded.Money.Value);
		Assert.Equal(42, loaded.Gems.Value);
		Assert.Equal("German", loaded.Language);
		Assert.Equal(player.CityState.Count, loaded.CityState.Count);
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
	}

	[Fact]
	public void ADamagedSaveLoadsTheBackupAndWithBothDamagedANewPlayer()
	{
		var scene = mainScene();
		var saveLoad = scene.Resolve<SaveLoad>();
		var player = scene.Resolve<PlayerData>();
		player.Gems.Value = 7;
		saveLoad.Save(player, "test");
		// A write cut short leaves half a file.
		var save = Path.Combine(dir, "saveGame.idl");
		File.WriteAllText(save, File.ReadAllText(save).Substring(0, 40));
		var fromBackup = (PlayerData)saveLoad.Load();
		Assert.Equal(player.playerId, fromBackup.playerId);
		Assert.Equal(7, fromBackup.Gems.Value);

		File.WriteAllText(Path.Combine(dir, "saveGameBak.idl"), "not a save");
		var fresh = (PlayerData)saveLoad.Load();
		Assert.NotEqual(player.playerId, fresh.playerId);
		Assert.Equal(0, fresh.Gems.Value);
	}

	[Fact]
	public void TheConfigCacheIsSharedByEveryInstanceAndFallsBackToTheBundledData()
	{
		var cache = mainScene().Resolve<StringCache>();
		var bundled = Resources.Load<TextAsset>("Config/texts").text;
		Assert.Equal(bundled, cache.Get("Config/texts"));
		Assert.Equal(Resources.Load<TextAsset>("Settings").text, cache.Get("Settings"));
		Assert.Null(cache.Get("Config/no_such_table"));

		// TSVParser reads through its own instance.
		cache.Cache("Config/texts", "key\tEnglish\nGreeting\tHello");
		Assert.Equal("Hello", TSVParser.parser.parseResource("texts").Last()[1]);
		cache.Empty();
		Assert.Equal(bundled, new StringCache().Get("Config/texts"));
	}

	[Fact]
	public void SessionsStartOnLaunchAndOnResumeAndSumThePlayTimeUpToEachSave()
	{
		var scene = mainScene();
		var player = scene.Resolve<PlayerData>();
		var session = scene.Resolve<SessionService>();
		session.Initialize();
		Engine.Frame();
		Assert.Equal(1, player.SessionNumber.Value);
		Assert.True(session.newUser.Value);

		Engine.Run(60);
		scene.Resolve<SaveLoad>().Save(player, "app_pause");
		Engine.SetPaused(true);
		UnbiasedTime.Instance.secondsMovedForward += 3600;
		Engine.SetPaused(false);
		Engine.Frame();
		Engine.Frame();
		Assert.Equal(2, player.SessionNumber.Value);
		Assert.False(session.newUser.Value);
		Assert.InRange(TimeSpan.FromTicks(player.SumOfPreviousSessionTimes.Value).TotalSeconds, 59.9, 60.1);
		Assert.InRange(TimeSpan.FromTicks(session.TicksSinceLastSave()).TotalSeconds, 3600, 3600.1);
	}
}
