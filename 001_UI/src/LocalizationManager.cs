/*
 * Singleton that chooses a language from the device's Java locale, keeps an ID-to-text table for
 * it and replaces "ID_" words in strings. Awake registers the instance and picks a default code;
 * Initialize then normalizes it and loads offline entries. LoadLanguage or SetLanguage builds the
 * table from game data, downloading it and a font bundle first for anything other than English.
 * Offline entries from scene objects are merged in afterwards, with existing keys kept.
 */
using System.Collections.Generic;
using System.Collections;
using System.IO;
using UnityEngine;
using System;
using TMPro;
using System.Linq;
using Newtonsoft.Json.Linq;

public class LocalizationManager : MonoBehaviour
{
    public const string DEFAULT_LOCALE = "en";
    /// <summary>
    /// Static, so it is shared through the Locale property; SetLocale, LoadLanguage, SetLanguage
    /// and Awake all overwrite it.
    /// </summary>
    static string locale = DEFAULT_LOCALE;

    static LocalizationManager _instance;
    /// <summary>
    /// One table per locale; after LoadDictionary, _lookupTable refers to the current locale's
    /// table, so AddEntry writes into that same dictionary.
    /// </summary>
    Dictionary<string/*locale*/, Dictionary<string/*ID*/, string/*Text*/>> _dictionaries = new Dictionary<string, Dictionary<string, string>>();
    /// <summary>
    /// Offline entries that Initialize loads go into this preallocated table; LoadDictionary later
    /// replaces it with the locale's own table.
    /// </summary>
    Dictionary<string/*ID*/, string/*Text*/> _lookupTable = new Dictionary<string, string>(4096);
    TMPro.TMP_FontAsset _font;

    /// <summary>
    /// TEXTMESH MATERIAL
    /// </summary>
    Material _fontMaterial;

    public static LocalizationManager Instance { get { return _instance; } }
    public TMPro.TMP_FontAsset LocFont { get { return _font; } set { _font = value; } }

    // List of available languages
    public static string[] language_abbr = new string[] { "en", "fr", "pt", "de", "ru", "es", "it", "kr", "zh", "debug" };

    public Material LocMaterial { get { return _fontMaterial; } set { _fontMaterial = value; } }
    public static string Locale { get { return locale; } set { locale = value; } }
    string defaultLocale = string.Empty;

    /// <summary>
    /// Registers the singleton and derives defaultLocale from the device's default Java Locale
    /// string; only the Korean and Chinese branches also set locale.
    /// </summary>
    public void Awake()
    {
        _instance = this;
        defaultLocale = DEFAULT_LOCALE;

        if(!string.IsNullOrEmpty(Setup.DebugLocale))
        {
            defaultLocale = Setup.DebugLocale;
        }

        AndroidJavaClass c = new AndroidJavaClass("java/util/Locale");
        AndroidJavaObject o = c.CallStatic<AndroidJavaObject>("getDefault");
        defaultLocale = o.Call<string>("toString");

        // Any string containing "ko", such as ko_KR, maps to "kr", the code used in language_abbr.
        if (defaultLocale.Contains("ko") || defaultLocale.Contains("ko_KR"))
        {
            defaultLocale = "kr";
            locale = defaultLocale;
        }
        else if (defaultLocale.Contains("zh-") || defaultLocale.Contains("zh_"))
        {
            // Only traditional variants (TW, HK, Hant), matched ignoring case, map to "zh"; any
            // other Chinese locale such as zh_CN falls back to English.
            string[] variants = {
                "zh-TW", "zh_TW", "zh-HK", "zh_HK", "zh-Hant", "zh_Hant"
            };
            bool found = false;
            for (int i = 0; i < variants.Length; ++i)
            {
                if (defaultLocale.ToLower().Contains(variants[i].ToLower()))
                {
                    defaultLocale = "zh";
                    locale = defaultLocale;
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                defaultLocale = DEFAULT_LOCALE;
                locale = defaultLocale;
            }
        }
    }

    /// <summary>
    /// Call after Awake: SetLocale turns defaultLocale into a supported code, then that locale's
    /// offline entries are added to the current table.
    /// </summary>
    public void Initialize()
    {
        SetLocale(defaultLocale);
        LoadOfflineData(GetOfflineErrorDataPath(locale));

    }

    /// <summary>
    /// Returns the country part of the device's default Java Locale, for example "KR" for ko_KR.
    /// </summary>
    public string GetCountryCode()
    {
        AndroidJavaClass c = new AndroidJavaClass("java/util/Locale");
        AndroidJavaObject o = c.CallStatic<AndroidJavaObject>("getDefault");
        return o.Call<string>("getCountry");
    }

    /// <summary>
    /// "pt-BR" becomes "pt_br"; an exact match in language_abbr is kept, otherwise the part before
    /// the first underscore, here "pt"; anything else leaves "en".
    /// </summary>
    public void SetLocale(string l)
    {
        l = l.Replace('-', '_');
        l = l.ToLower();
        locale = DEFAULT_LOCALE;

        System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>(language_abbr);
        try
        {
            if (list.Contains(l))
                locale = l;
            else
            {
                string[] split = l.Split('_');
                if (list.Contains(split[0]))
                    locale = split[0];
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// A locale that the game data does not list as supported, compared ignoring case, falls back
    /// to English; the check is skipped while GamedataManager is missing.
    /// </summary>
    public void LoadLanguage(System.Action cb)
    {

        //try to use the set locale

        // if the locale doesnt exist in the list of supported languages
        // default to english

        if (!locale.Equals(DEFAULT_LOCALE) && BELNEZA.Client.GamedataManager.Instance != null) // don't check if its DEFAULT_LOCALE
        {
            var list = BELNEZA.Client.GamedataManager.Instance.Gamedata.Constants.GetSupportedLanguages();
            if (list.FindIndex(x => x.Equals(locale, StringComparison.InvariantCultureIgnoreCase)) == -1)
            {
                locale = DEFAULT_LOCALE;
            }
        }

        // English builds its table from bundled data and calls cb at once; other locales download
        // first, then build the table and load the font bundle before cb. With no ClientManager,
        // cb is not called.
        if (locale == DEFAULT_LOCALE) // english is built in
        {
            LoadDictionary();
            cb();
        }
        else if (BELNEZA.Client.ClientManager.Instance != null)
            BELNEZA.Client.ClientManager.Instance.DownloadLocalization(locale, () => 
            {
                LoadDictionary();

                LoadLocAssets(locale, () => {
                    cb();
                });
            });
    }
    

    /// <summary>
    /// Wraps the coroutine so callers can pass a plain callback.
    /// </summary>
    private void LoadLocAssets(string fontid, System.Action cb)
    {
        StartCoroutine(_locAssetLoad(fontid, () => {
            cb();
        }));
    }
    /// <summary>
    /// The first value for a key wins: game-data entries added before offline entries keep their
    /// text.
    /// </summary>
    public void AddEntry(string key, string value)
    {
        if (_lookupTable.ContainsKey(key) == true)
            return;

        _lookupTable.Add(key, value);
    }

    IEnumerator _locAssetLoad(string fontid, System.Action cb)
    {
        // For "kr" this gives "Localization/kr_Bundle".
        string fontBundle = "Localization/" + fontid + "_Bundle";

        yield return StartCoroutine(BELNEZA.AssetManager.Instance.LoadBundleAsync(fontBundle, null));
		List<string> assets = BELNEZA.AssetManager.Instance.GetAssetNamesFromBundle(fontBundle, string.Empty);

		for (int i = 0; i < assets.Count; ++i)
		{
			// Only assets on a /fonts path are used: an extension containing "mat" becomes the
			// font material and one containing "asset" the TMP font, both loaded as PERMANENT.
			if(assets[i].IndexOf("/fonts", StringComparison.OrdinalIgnoreCase) >= 0)
			{
				string extension = Path.GetExtension(assets[i]);

				if(extension.Contains("mat"))
				{
                    _fontMaterial = BELNEZA.AssetManager.Instance.LoadAsset(assets[i], BELNEZA.AssetManager.AssetStorage.PERMANENT) as Material;
				}
				if(extension.Contains("asset"))
				{
					_font = BELNEZA.AssetManager.Instance.LoadAsset(assets[i], BELNEZA.AssetManager.AssetStorage.PERMANENT) as TMP_FontAsset;
				}
			}
		}
		// The font definition is read only when both a font and a material are set; cb runs either
		// way.
		if (_font != null && _fontMaterial != null)
		{
			_font.ReadFontDefinition();
		}

        cb();
        yield break;
    }

    /// <summary>
    /// Collects each distinct character across all current texts in first-seen order; texts "aba"
    /// and "bc" give "abc".
    /// </summary>
    public string GetUniqueCharacters()
    {
        List<char> chars = new List<char>();
        foreach (string key in _lookupTable.Keys)
        {
            string text = _lookupTable[key];
            if (string.IsNullOrEmpty(text))
                continue;

            for (int i = 0; i < text.Length; ++i)
            {
                if (chars.Contains(text[i]) == true)
                    continue;

                chars.Add(text[i]);
            }
        }

        string uniqueString = string.Empty;
        for (int i = 0; i < chars.Count; ++i)
        {
            uniqueString += chars[i];
        }
        return uniqueString;
    }

    /// <summary>
    /// An empty code or "debug" destroys the font and material, empties every table and returns
    /// without calling cb, so Localize then returns ID words unchanged.
    /// </summary>
    public void SetLanguage(string loc, System.Action cb)
    {
        locale = loc;

        if (string.IsNullOrEmpty(loc) || loc == "debug")
        {
            Destroy(_font);
            _font = null;

            Destroy(_fontMaterial);
            _fontMaterial = null;

            _dictionaries.Clear();
            _lookupTable.Clear();

            return;
        }

        LoadLanguage(() => {
            cb();
        });
    }

    private const string OFFLINE_DATA_DIR = "OfflineData/";
    private const string OFFLINE_DATA_FILE_PREFIX = "offline_loc_";
    /// <summary>
    /// For "fr" this gives "offline_loc_fr", which ReadOfflineData looks up as a GameObject name.
    /// </summary>
    public static string GetOfflineErrorDataPath(string local)
    {
        return OFFLINE_DATA_FILE_PREFIX + local;
    }
    private static string GetDefaultOfflineErrorDataPath()
    {
        return OFFLINE_DATA_FILE_PREFIX + DEFAULT_LOCALE;
    }
    /// <summary>
    /// Entries with empty text are skipped; the rest go through AddEntry, so keys already in the
    /// table keep their value.
    /// </summary>
    private void LoadOfflineData(string lang)
    {
        var data = ReadOfflineData(lang);

        foreach (var d in data.Keys)
        {
            if( string.IsNullOrEmpty(data[d] ))continue;
            AddEntry(d, data[d]);
        }
    }

    public static Dictionary<string, string> ReadOfflineData(string lang)
    {
        Dictionary<string, string> loc = new Dictionary<string, string>();

        TextAsset textAsset = null;
        Debug.LogError("FIND: " + GetOfflineErrorDataPath(Locale));
        // GameObject.Find sees only active objects; if neither the current Locale's object nor the
        // English one is found, an empty dictionary is returned.
        GameObject offlineLoc = GameObject.Find(GetOfflineErrorDataPath(Locale));
        {
            if (offlineLoc != null)
            {
                textAsset = offlineLoc.GetComponent<BootOfflineLoc>().locData;
            }
            else
            {
                Debug.LogError("FIND1: " + GetDefaultOfflineErrorDataPath());
                GameObject defOfflineLoc = GameObject.Find(GetDefaultOfflineErrorDataPath());
                if (defOfflineLoc != null)
                {
                    textAsset = defOfflineLoc.GetComponent<BootOfflineLoc>().locData;
                }
            }
        }

        if (textAsset == null)
            return loc;

        // Malformed JSON makes JObject.Parse throw out of this method; a document without "items"
        // yields an empty dictionary.
        JObject jobjLoc = JObject.Parse(textAsset.text);
        if (jobjLoc.SelectToken("items") != null)
        {
            // note this isnt strictly a list like this, but items and then a bunch of results
            // for each item ID. so we need to go 2 level here.
            JToken tokenSelect = jobjLoc.SelectToken("items");

            // Each child is one item; entries without a description or id are skipped.
            foreach (var child in tokenSelect.Children())
            {
                try
                {
                    string text = child.SelectToken("description").Value<string>();
                    string id = child.SelectToken("id").Value<string>();
                    // A duplicate id throws from Dictionary.Add and is skipped.
                    loc.Add(id, text);
                }
                catch (Exception)
                {
                }
            }
        }
        return loc;
    }
    /// <summary>
    /// English reads Gamedata.Localization and other locales read Gamedata.SettingsLocalization; a
    /// duplicate ID in that data makes Dictionary.Add throw. Offline entries are merged in
    /// afterwards without overriding.
    /// </summary>
    private void LoadDictionary()
    {
        // A fresh table replaces any earlier one for this locale, so reloading does not collide
        // with keys from a previous load.
        _dictionaries[locale] = new Dictionary<string, string>();

        if (BELNEZA.Client.GamedataManager.Instance != null)
        {
            BELNEZA.Client.Gamedata.LocalizationWrapper localizationWrapper = BELNEZA.Client.GamedataManager.Instance.Gamedata.Localization;
            if (locale != DEFAULT_LOCALE)
            {
                localizationWrapper = BELNEZA.Client.GamedataManager.Instance.Gamedata.SettingsLocalization;
            }

            if (localizationWrapper != null)
            {
                foreach (BELNEZA.Client.Gamedata.LocalizationData data in localizationWrapper.Items)
                {
                    _dictionaries[locale].Add(data.ID, data.Text);
                }
            }
        }
        // fetch the lookup table
        _lookupTable = _dictionaries[locale];

        // append offline data
        LoadOfflineData(GetOfflineErrorDataPath(locale));
    }

    /// <summary>
    /// Splits on single spaces and swaps each word starting with "ID_" that has a table entry;
    /// "ID_OK now" with ID_OK mapped to "Okay" gives "Okay now". A word with punctuation attached,
    /// like "ID_OK,", does not match. Words are rejoined with one space and the ends trimmed, so
    /// inner runs of spaces survive.
    /// </summary>
    public string Localize(string input)
    {
        string localized = string.Empty;
        if (string.IsNullOrEmpty(input))
            return localized;

        string[] split = input.Split(' ');

        for (int i = 0; i < split.Length; ++i)
        {
            if (split[i].StartsWith("ID_") == true)
            {
                string localizedText;
                if (_lookupTable.TryGetValue(split[i], out localizedText) == true)
                {
                    localized += localizedText + " ";
                }
                else
                {
                    localized += split[i] + " ";
                }
            }
            else
            {
                localized += split[i] + " ";
            }
        }

        // trim the last space.
        localized = localized.Trim();
        return localized;
    }

}
