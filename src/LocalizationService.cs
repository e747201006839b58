/*
 * Loads the texts TSV resource and keeps the translations for one language. Init fills
 * SupportedLanguages from the header row and takes that language's column per key. The language is
 * the player's choice, else the OS language, else English. Text looks keys up, fills in arguments
 * and reshapes Arabic output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ArabicSupport;
using UnityEngine;
using Zenject;

public class LocalizationService
{
	[Inject]
	public BaseData player;
	private bool isArabic = false;
	public Dictionary<string, string> texts = new Dictionary<string, string>();
	public List<string> SupportedLanguages = new List<string>();

	public LocalizationService()
	{

	}

	[PostInject]
	public void Init()
	{
		var rows = TSVParser.parser.parseResource("texts");
		texts = parse(rows);
		isArabic = Language() == "Arabic";
	}

	public Dictionary<string, string> parse(IEnumerable<string[]> rows)
	{
		// Column 0 holds keys. The +1 below maps a list position back to its column only while no
		// Description column comes before a language column.
		SupportedLanguages = rows.First().Skip(1).Select(s => s.Trim()).Where(s => s != "Description").ToList();
		Dictionary<string, string> res = new Dictionary<string, string>();
		var i = SupportedLanguages.IndexOf(Language()) + 1; //languages start from second column
		foreach (var r in rows.Skip(1).Where(r => r[0] != string.Empty))
		{
			try
			{
				// Duplicate keys, and rows too short for the language column, throw here and are
				// logged and skipped, so the first occurrence of a key wins.
				res.Add(r [0], r [i]);
			}
			catch (Exception e)
			{
				Debuggable.debug(rows, "Unable to get localized: " + string.Join(",", r) + "|index: " + i + ", len: " + r.Length + ", exception: " + e.Message);
			}
		}
		// Maps the empty key to an empty string. Rows with an empty key were skipped above, so
		// this Add cannot collide.
		res.Add(string.Empty, string.Empty);
		return res;
	}

	protected virtual string selectedLanguage() { return player.Language != null ? player.Language : string.Empty; }

	protected virtual string defaultLanguage() { return SystemLanguage.English.ToString(); }

	protected virtual string osLanguage()
	{
		string lang = Application.systemLanguage.ToString();
		if (lang == "Chinese")
		{
			string locale = SysLocalePlugin.SysLocale.getSystemLocale();
			if (locale.Contains("zh-CN") 
                || locale.Contains("zh_CN") 
                || locale.Contains("zh-SG") 
                || locale.Contains("zh_SG")
                || locale.Contains("zh-Hans")
                || locale.Contains("zh_Hans"))
				lang = "ChineseSimplified";
			else
				lang = "ChineseTraditional";
		}
		return lang;
	}

	public string Language()
	{
		// First throws if none of the three candidates is in SupportedLanguages, which parse fills
		// before calling this.
		return new[] { selectedLanguage(), osLanguage(), defaultLanguage() }.First(l => SupportedLanguages.Contains(l));
	}

	public string Text(string key, params object[] args)
	{
		if (!texts.ContainsKey(key))
			throw new SystemException("Unknown localization key: " + key + " (params: " + string.Join(",", args.Select(a => string.Empty + a).ToArray()) + ")");
		string translation;
		try
		{
			translation = string.Format(texts[key], args);
		}
		catch (Exception)
		{
			throw new SystemException("Error localizing: \"" + texts[key] + "\", " + key + " (" + string.Join(",", args.Select(s => string.Empty + s).ToArray()) + ")");
		}

		if (isArabic)
		{
			translation = ArabicFixer.Fix(translation, true, true);
		}

		return translation;
	}
}
