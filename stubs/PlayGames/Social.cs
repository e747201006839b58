// Stand-in for UnityEngine.Social and UnityEngine.SocialPlatforms (the platform game service): sign-in succeeds when asked; achievements are recorded and logged.
using System;
using System.Linq;
using GooglePlayGames;

namespace UnityEngine.SocialPlatforms
{
	public interface IAchievement
	{
		string id { get; set; }
		bool completed { get; }
	}

	public interface ILocalUser
	{
		void Authenticate( Action<bool> callback );
		bool authenticated { get; }
	}

	public interface ISocialPlatform { }
}

namespace UnityEngine
{
	using UnityEngine.SocialPlatforms;

	public static class Social
	{
		class LocalUser : ILocalUser
		{
			public bool authenticated { get; set; }

			/// <summary>
			/// This always signs in and calls back at once with true, while the platform's sign-in
			/// can fail and answers later.
			/// </summary>
			public void Authenticate( Action<bool> callback )
			{
				authenticated = true;
				Debug.Log( "Social: signed in to " + Active );
				callback( true );
			}
		}

		class Achievement : IAchievement
		{
			public string id { get; set; }
			public bool completed { get; set; }
		}

		static readonly LocalUser user = new LocalUser();

		public static ISocialPlatform Active { get; set; }

		public static ILocalUser localUser { get { return user; } }

		internal static void SignOut()
		{
			user.authenticated = false;
		}

		public static IAchievement CreateAchievement()
		{
			return new Achievement();
		}

		// The achievements reported complete so far.
		public static void LoadAchievements( Action<IAchievement[]> callback )
		{
			callback( PlayGamesPlatform.ReportedAchievements.Select( id => (IAchievement)new Achievement { id = id, completed = true } ).ToArray() );
		}

		public static void ReportProgress( string achievementID, double progress, Action<bool> callback )
		{
			if ( user.authenticated && progress >= 100 && !PlayGamesPlatform.ReportedAchievements.Contains( achievementID ) )
				PlayGamesPlatform.ReportedAchievements.Add( achievementID );
			Debug.Log( "Social: achievement " + achievementID + " progress " + progress );
			callback( user.authenticated );
		}

		/// <summary>
		/// This only logs and shows no screen, while the platform's call opens its achievements
		/// screen.
		/// </summary>
		public static void ShowAchievementsUI()
		{
			Debug.Log( "Social: achievements UI: " + string.Join( ", ", PlayGamesPlatform.ReportedAchievements ) );
		}

		public static void ShowLeaderboardUI()
		{
			Debug.Log( "Social: leaderboard UI" );
		}
	}
}
