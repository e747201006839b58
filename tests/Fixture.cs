using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Zenject;

// The engine stand-in is one process-wide world, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The game started as the player starts it (Scenes), in a save folder of the test's own, run
/// until the Main scene has started.
/// </summary>
public class Game
{
	public readonly string Data;

	public Game(string data = null)
	{
		Data = data ?? Path.Combine(NewFolder(), "save");
		Scenes.Start(Data);
		Until(() => Started);
	}

	public bool Started
	{
		get { return Engine.Roots.Any(r => r.name == "Main") && Get<GameService>().SceneStarted.Value; }
	}

	public T Get<T>() { return SceneContainer.Current.Resolve<T>(); }

	public PlayerData Player { get { return Get<PlayerData>(); } }

	/// <summary>A lot's economy runner; lot 1 is the town hall.</summary>
	public LotEconomyRunner Lot(int id = 1) { return Get<GameService>().EconomyRunners[id]; }

	/// <summary>A new temporary folder's path, for save folders of the test's own.</summary>
	public static string NewFolder() { return Path.Combine(Path.GetTempPath(), "game-" + Guid.NewGuid()); }

	/// <summary>Runs a player command (click, hold, call, wait, show, ...).</summary>
	public string Run(string command) { return Program.Run(command); }

	public string Text(string path) { return Program.Find(path).GetComponent<UnityEngine.UI.Text>().text; }

	public bool Shown(string path) { return Program.Find(path).activeInHierarchy; }

	public bool Interactable(string path) { return Program.Find(path).GetComponent<UnityEngine.UI.Button>().interactable; }

	/// <summary>Shows an ad once one is ready and runs until it has been watched to the end.</summary>
	public void Watch(string command)
	{
		Until(() => Get<AdService>().AdReady.Value);
		var watched = Player.AdsInLifetime;
		Run(command);
		Until(() => Player.AdsInLifetime > watched);
	}

	/// <summary>Runs frames until the condition holds, at most a minute of game time.</summary>
	public void Until(Func<bool> condition)
	{
		for (int i = 0; i < 3600 && !condition(); i++) Engine.Frame();
		Assert.True(condition(), "condition not reached");
	}
}
