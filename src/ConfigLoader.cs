using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx;
using Zenject;

/// <summary>
/// Turns a config channel reply into key/value pairs to be written to the StringCache.
/// </summary>
public class ConfigLoader
{
	[Inject]
	private StringCache configCache;

	[Inject]
	private OmniataChannels channels;

	public ConfigLoader()
	{
	}

	public IObservable<string> configMessagesHARDCODED()
	{
		var msg = @"
{
	""content"": [
		{
			""Config"": {
				""ingredients"": ""ingredientName\tingredientUnlockPrice\tingredientInitialPrice\tingredientPriceMultiplier\tingredientInitialProfit\tingredientInitialTime\r\n1\t0\t3\t1.1\t1\t0.6\r\n2\t6000\t60\t1.2\t15\t6\r\n3\t720\t720\t1.3\t180\t18\r\n4\t42000\t42000\t1.4\t21000\t54\r\n5\t2.10E+07\t2.10E+06\t1.5\t1.05E+06\t162\r\n6\t3.14E+09\t3.14E+07\t1.6\t1.57E+07\t486\r\n7\t1.99E+12\t1.99E+08\t1.7\t9.95E+07\t1458\r\n8\t7.00E+16\t7.00E+08\t1.8\t3.50E+08\t4374\r\n9\t8.88E+20\t8.88E+09\t1.9\t4.44E+09\t13122""
			}
		},
		{
			""Settings"": {
				""CarnivalDuration"": 1, 
				""bar"": 1 
			}
		},
		{
			""Settings"": {
				""foo"": 666, 
				""baz"": 666 
			}
		}
	]
}";

		return Observable.Return(msg);
	}

	// saves config to StringCache synchronously
	public void cache(KeyValuePair<string, string> kv)
	{
		configCache.Cache(kv.Key, kv.Value);
		Debug.Log("Cached config: " + kv.Key);
	}

	protected IObservable<string> configMessages()
	{
		return channels.configChannel()
			.Select(www => www.text);
	}

	/// <returns>Returns configs from all the messages that are of the following structure:
	/// <example>
	/// {
	///		"content": [
	///			{ 
	///				"Config": { 
	///					"foo": "{ 'bar': 666 }" // result["Config/foo"] = "{ 'bar': 666 }"
	///				} 
	///			}
	///		]
	///	}
	/// </example>
	/// Configs with same keys override eachother in the order of the message so that if key exists on
	/// message N but not on N + 1, the result of the key of N is used.
	/// </returns>
	public IObservable<List<KeyValuePair<string, string>>> Configs()
	{
		return configMessages().Select(text => parseConfig(text));
	}
		
	/// <summary>
	/// Parses KeyValuePairs which're to be cached and known game settings from a config message reply
	/// </summary>
	/// <param name="content">Serialized JSON string received e.g. from the sentinel where different types of messages are squashed together in a an array: `{ "content": [{...}, {...}] }`.</param>
	/// <returns>Returns a list of<see cref="KeyValuePair"/> objects. These keys are to be saved in the 'Config/'-prefixed namespace for future persistance in the <see cref="StringCache"/> as well as freshly applied known game settings from the reply.</returns>
	protected List<KeyValuePair<string, string>> parseConfig(string content)
	{
		var json = JSONObject.Create(content);

		var messages = json.asJSONObject("content", JSONObject.Type.ARRAY).list;

		// All "Config/" entries come before the single "Settings" entry, and loadConfigs caches
		// them in this order.
		return configs(messages).Concat(gameSettings(messages)).ToList();

	}

	/// <summary>
	/// Parses KeyValuePairs - known to be 0 or 1 - from JSONObject messages which're namespaced with "Settings"
	/// </summary>
	/// <param name="messages">Serialized JSON array</param>
	/// <returns></returns>
	protected List<KeyValuePair<string, string>> gameSettings(List<JSONObject> messages)
	{
		var settingsPairs = new List<KeyValuePair<string, string>>();

		JSONObject settingsJSON = JSONObject.obj;

		// Settings objects from all messages are merged into one, starting from the last message;
		// messages without "Settings" are skipped.
		messages.Select(m => m.asCustom("Settings", e => e, () => (JSONObject)null))
				.Where(m => m != null)
				.Reverse()
				.ToList()
				.ForEach(m => settingsJSON.Merge(m));
		
		// When no message has settings, no "Settings" pair is returned.
		if (settingsJSON.list.Count() > 0)
			settingsPairs.Add(new KeyValuePair<string, string>("Settings", settingsJSON.ToString()));
		
		return settingsPairs;
	}

	/// <summary>
	/// Parses KeyValuePairs of which the key is to be saved in the 'Config/'-prefixed namespace for future persistance in the <see cref="StringCache"/>
	/// </summary>
	/// <param name="messages">Serialized JSON array</param>
	/// <returns></returns>
	protected List<KeyValuePair<string, string>> configs(List<JSONObject> messages)
	{
		// Pairs from every message are kept in message order; duplicate keys across messages are
		// not removed here.
		return messages
			.SelectMany(message =>
				message.asCustom("Config", 
					e => parseConfigs(e), 
					() => new Dictionary<string, string>()))
			.ToList();
	}

	public static Dictionary<string, string> parseConfigs(JSONObject j)
	{
		var dict = new Dictionary<string, string>();
		
		// A failure on one key, such as a duplicate name within the object, drops only that key.
		for (int i = 0; i < j.keys.Count; i++)
		{
			try
			{
				var key = j.keys[i];
				var content = j.asCustom(key,
					raw => raw.str.Replace("\\t", "\t").Replace("\\n", "\n"),
					() => (string)null);

				if (content != null)
					dict.Add("Config/" + key, content);
			}	
			catch (Exception)
			{
			}
		}

		return dict;
	}
}
