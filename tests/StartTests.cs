using System.IO;
using System.Linq;
using TheNextFlow.UnityPlugins;
using UnityEngine;
using Xunit;

/// <summary>Issue 14: the start-up from the Init scene to the Main scene, and its fallbacks.</summary>
public class StartTests
{
	[Fact]
	public void StartsMainWithTheHudAndCachesTheServedConfigs()
	{
		var game = new Game();
		Assert.Equal("0", game.Text("Main/HUD/PlayerMoneyText"));
		Assert.Equal(game.Player.Gems.Value.ToString(), game.Text("Main/HUD/PlayerGemsText"));
		Assert.Equal("0", game.Text("Main/HUD/PlayerLoveText"));
		// The configs the channel served are cached in the save folder.
		Assert.True(File.Exists(Path.Combine(game.Data, "StringCache", "Config", "structure_mapping")));
	}

	[Fact]
	public void MainStillLoadsWhenTheConfigChannelFails()
	{
		ConfigChannelServer.Failing = true;
		try
		{
			var game = new Game();
			Assert.False(Directory.Exists(Path.Combine(game.Data, "StringCache", "Config")));
			// The lots come from the bundled tables instead.
			Assert.NotEmpty(game.Get<Economies>().BuildingSpots);
		}
		finally { ConfigChannelServer.Failing = false; }
	}

	[Fact]
	public void AnAppBelowTheMinimumVersionShowsTheForceUpdateDialogAndStops()
	{
		var version = Engine.Version;
		Engine.Version = "0.0.9";
		try
		{
			Scenes.Start(Path.Combine(Game.NewFolder(), "save"));
			Engine.Run(30);
			Assert.NotNull(MobileNativePopups.Open);
			Assert.DoesNotContain(Engine.Roots, r => r.name == "Main");
			MobileNativePopups.PressButton();
		}
		finally { Engine.Version = version; }
	}
}
