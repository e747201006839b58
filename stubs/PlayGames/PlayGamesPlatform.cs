// Stand-in for Google Play Games (GooglePlayGames.PlayGamesPlatform): sign-in always succeeds; reported achievements are kept in a static list.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesPlatform : ISocialPlatform
	{
		public static bool DebugLogEnabled;
		public static readonly PlayGamesPlatform Instance = new PlayGamesPlatform();
		/// <summary>Ids of the achievements reported complete, in order.</summary>
		public static readonly List<string> ReportedAchievements = new List<string>();

		public static void Activate()
		{
			Social.Active = Instance;
		}

		public void SignOut()
		{
			Social.SignOut();
		}

		public override string ToString()
		{
			return "GooglePlayGames";
		}
	}
}
