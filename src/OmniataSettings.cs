/*
 * Serializable settings holding one API key for each platform (iOS, Android, editor) and stage
 * (dev, live), plus an organisation value.
 */
using System;
using UnityEngine;

[Serializable]
public class OmniataSettings
{
    public string ApiKeyiOSDev = "YOUR_OMNIATA_API_KEY_IOS_DEV";
    public string ApiKeyiOSLive = "YOUR_OMNIATA_API_KEY_IOS_LIVE";
    public string ApiKeyAndroidDev = "YOUR_OMNIATA_API_KEY_ANDROID_DEV";
    public string ApiKeyAndroidLive = "YOUR_OMNIATA_API_KEY_ANDROID_LIVE";
    public string ApiKeyEditorDev = "YOUR_OMNIATA_API_KEY_EDITOR_DEV";
    public string ApiKeyEditorLive = "YOUR_OMNIATA_API_KEY_EDITOR_LIVE";
    public string Org = "YOUR_OMNIATA_ORG";
}
