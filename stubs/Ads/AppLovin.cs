// Stand-in for the AppLovin SDK (its global AppLovin class): an interstitial loads a moment after the SDK starts and after each preload; its events reach the listener object's onAppLovinEventReceived, as the SDK's Unity messages do.
using System.Linq;
using UnityEngine;

public static class AppLovin
{
	/// <summary>How the next interstitial ends (a test's setting); a skipped one is hidden all the same.</summary>
	public static AdOutcome NextShow;
	static bool initialized, loaded;
	static string listener;

	public static void SetSdkKey(string sdkKey) { }

	public static void InitializeSdk()
	{
		initialized = true;
		PreloadInterstitial();
	}

	public static void SetUnityAdListener(string gameObjectName) { listener = gameObjectName; }

	public static bool HasPreloadedInterstitial() => AdPlayback.Available(ref NextShow, loaded);

	public static void PreloadInterstitial()
	{
		if (initialized) AdPlayback.After(() => { loaded = true; Send("LOADEDINTER"); });
	}

	public static void ShowInterstitial()
	{
		AdPlayback.Take(ref NextShow);
		loaded = false;
		Debug.Log("AppLovin: showing an interstitial");
		Send("DISPLAYEDINTER");
		AdPlayback.After(() => Send("HIDDENINTER"));
	}

	// Unity's UnitySendMessage: the active objects of that name get the message.
	static void Send(string ev)
	{
		foreach (var go in Engine.objects.ToList())
			if (go && go.name == listener && go.activeInHierarchy)
				foreach (var b in go.GetComponents<Behaviour>()) Engine.Send(b, "onAppLovinEventReceived", ev);
	}
}
