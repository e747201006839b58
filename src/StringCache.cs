using System.IO;
using UnityEngine;

/// <summary>
/// The config cache: the configs and settings last downloaded, by key ("Config/&lt;name&gt;",
/// "Settings"). Entries are files in the persistent data folder, so every instance sees the same
/// ones; a key never cached reads the game's bundled Resources/&lt;key&gt;.
/// </summary>
public class StringCache
{
	/// <summary>
	/// Null when the key is neither cached nor bundled.
	/// </summary>
	public string Get(string key)
	{
		if (File.Exists(PathOf(key)))
			return File.ReadAllText(PathOf(key));
		var bundled = Resources.Load<TextAsset>(key);
		return bundled != null ? bundled.text : null;
	}

	public void Cache(string key, string value)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(PathOf(key)));
		File.WriteAllText(PathOf(key), value);
	}

	/// <summary>
	/// Drops every cached entry, so each key reads the bundled data again.
	/// </summary>
	public void Empty()
	{
		if (Directory.Exists(PathOf("")))
			Directory.Delete(PathOf(""), true);
	}

	static string PathOf(string key)
	{
		return Path.Combine(Application.persistentDataPath, "StringCache", key);
	}
}
