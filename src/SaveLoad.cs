using System;
using System.IO;
using UnityEngine;
using Zenject;

/// <summary>
/// Keeps the player's data in saveGame.idl in the persistent data folder, encrypted, with a copy
/// in saveGameBak.idl. The bound converter makes, reads and writes the data.
/// </summary>
public class SaveLoad
{
	public const string SAVE_FILE = "saveGame.idl";
	public const string BACKUP_FILE = "saveGameBak.idl";

	[Inject]
	private Encryptor encryptor;
	[Inject]
	private BaseDataConverter converter;
	[Inject]
	private TimeService timeService;

	/// <summary>
	/// The save, else the backup when the save is missing or unreadable, else a new player.
	/// </summary>
	public BaseData Load()
	{
		foreach (var file in new[] { SAVE_FILE, BACKUP_FILE })
		{
			try
			{
				if (!FileExists(file))
					continue;
				return JSONToBaseData(JSONObject.Create(encryptor.Decrypt(File.ReadAllText(PathOf(file)))));
			}
			catch (Exception e)
			{
				Debug.LogWarning("Could not load " + file + ": " + e.Message);
			}
		}
		Debug.Log("No save game, starting a new player");
		return converter.Create();
	}

	/// <summary>
	/// Stamps the save time and reason, then writes.
	/// </summary>
	public void Save(BaseData data, string reason)
	{
		data.LastSaved = timeService.NowTicks();
		SaveWithPreadjustedTime(data, reason);
	}

	/// <summary>
	/// Keeps data.LastSaved, which a cloud save has already shifted to this device's clock. The
	/// backup is written first, so one whole file remains if a write is cut short.
	/// </summary>
	public void SaveWithPreadjustedTime(BaseData data, string reason)
	{
		data.LastSavedBy = reason;
		var text = encryptor.Encrypt(BaseDataToJSON(data).ToString());
		File.WriteAllText(PathOf(BACKUP_FILE), text);
		File.WriteAllText(PathOf(SAVE_FILE), text);
		Debug.Log("Saved game: " + reason);
	}

	/// <summary>
	/// Data written by this build is of the current data and file versions.
	/// </summary>
	public JSONObject BaseDataToJSON(BaseData data)
	{
		data.dataVersion = GameSettings.DATA_VERSION;
		data.SaveFileVersion = GameSettings.SAVE_FILE_VERSION;
		var json = new JSONObject(JSONObject.Type.OBJECT);
		converter.fillJson(json, data);
		return json;
	}

	public BaseData JSONToBaseData(JSONObject json)
	{
		var data = converter.Create();
		converter.fillBaseData(json, data);
		return data;
	}

	/// <summary>
	/// Off the device the save has one place only, the persistent data folder, so there is nowhere
	/// else to look; this reports whether a save is there.
	/// </summary>
	public void tryToLocateAndroidSaveGame()
	{
		Debug.Log((FileExists(SAVE_FILE) ? "Save game found in " : "No save game in ") + Application.persistentDataPath);
	}

	/// <summary>
	/// Prefixed to Application.persistentDataPath, which is already the app's private folder.
	/// </summary>
	public static string PrivateDirPrefix()
	{
		return string.Empty;
	}

	public bool FileExists(string file)
	{
		return File.Exists(PathOf(file));
	}

	/// <summary>
	/// Null when the file is missing.
	/// </summary>
	public static Texture2D LoadPNGAsTexture2D(string file, int width, int height)
	{
		if (!File.Exists(PathOf(file)))
			return null;
		var tex = new Texture2D(width, height);
		tex.LoadImage(File.ReadAllBytes(PathOf(file)));
		return tex;
	}

	public void SaveTexture2DAsPNG(Texture2D tex, string file)
	{
		File.WriteAllBytes(PathOf(file), tex.EncodeToPNG());
	}

	static string PathOf(string file)
	{
		return PrivateDirPrefix() + Application.persistentDataPath + "/" + file;
	}
}
