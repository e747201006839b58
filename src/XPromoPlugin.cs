using System;
using UniRx;
using UnityEngine;

/// <summary>
/// Cross-promotion: checks for and opens other apps, store pages and URLs, and reports each open
/// on XPromoActions. No other app is installed on this device.
/// </summary>
public static class XPromoPlugin
{
	static Subject<XPromoAction> actions = new Subject<XPromoAction>();

	public static IObservable<XPromoAction> XPromoActions => actions;

	public static bool isAppSupported(string app) => !string.IsNullOrEmpty(app);

	public static bool checkForExternalApp(string app) => false;

	public static void openAppOnDevice(string app) => report("OpenApp", app);

	public static void openAppStore(string app) => report("OpenStore", app);

	public static void openURL(string url)
	{
		report("OpenURL", url);
		Application.OpenURL(url);
	}

	static void report(string actionType, string target)
	{
		Debug.Log("XPromo " + actionType + " " + target);
		actions.OnNext(new XPromoAction(actionType, target));
	}
}
