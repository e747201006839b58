/*
 * Ties the player to the Omniata SDK. Initialize starts the SDK with the player's id and an org
 * and key taken from GameSettings. configChannel requests engager channel content over HTTP as an
 * observable.
 */
using Zenject;
using UnityEngine;
using UniRx;
using System;
using OmniataSDK;

public class OmniataChannels : IInitializable
{
	[Inject]
	private BaseData Data;
	[Inject]
	private GameSettings settings;
	
	
	protected IObservable<WWW> omniataChannel(int id)
	{
		var url = Omniata.engagerUrl + "api_key=" + getOmniataAPIKey() + "&channel_id=" + id + "&uid=" + Data.playerId;
		// UniRx's GetWWW sends the request only when the observable is subscribed.
		return ObservableWWW.GetWWW(url);
	}
	
	public IObservable<WWW> configChannel ()
	{
		return omniataChannel(settings.OmniataChannelConfigId);
	}
	
	public void Initialize ()
   	{
		if (Omniata.analyzerUrl == null)
        {

         Omniata.LogLevel  logLevel = settings.DebugBuild ? Omniata.LogLevel.VERBOSE : Omniata.LogLevel.ERROR;
            Debuggable.debug(this,  "Initialising Omniata");
			Omniata.Instance.appDidLaunch(getOmniataAPIKey(), Data.playerId, settings.Omniata.Org,logLevel);
		}
	}
	
	public string getOmniataAPIKey()
	{
		// Both startup and channel requests use this key, so debug builds talk to the dev Android
		// key.
		return settings.DebugBuild ?  settings.Omniata.ApiKeyAndroidDev : settings.Omniata.ApiKeyAndroidLive;
	}
	
}
