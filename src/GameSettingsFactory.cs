/*
 * Builds GameSettings by overlaying the JSON string cached under "Settings" onto default settings.
 * If reading or parsing that string throws, the exception is swallowed and the defaults are
 * returned as passed.
 */
using System;
using Zenject;

public class GameSettingsFactory : IFactory<GameSettings>
{
	[Inject]
	StringCache cache;
	public GameSettings Create(){ return customizedSettings(new GameSettings()); }
	
	/// <summary>
	/// The cache is field-injected, so this works only on an instance the container created.
	/// </summary>
	public GameSettings customizedSettings(GameSettings defaultSettings){return  Customized(defaultSettings,cache);	}

	public static GameSettings Customized(GameSettings defaultSettings,StringCache c)
    {
        try
        {
            var settingsJson = c.Get("Settings");
            var settings = JSONObject.Create(settingsJson);
            return GameSettings.JSONToSettings(settings,defaultSettings);
        } catch(Exception)
        { 
        }
        return defaultSettings;
    }
}
