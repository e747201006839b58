/*
 * Holds the iOS and Android API keys as a serializable class, so Unity can store and edit them.
 */
using System;

[Serializable]
public class FlurrySettings
{
    public string FlurryIosApiKey = "YOUR_FLURRY_IOS_API_KEY";
    public string FlurryAndroidApiKey = "YOUR_FLURRY_ANDROID_API_KEY";
}
