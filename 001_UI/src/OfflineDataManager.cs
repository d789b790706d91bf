/*
 * Holds lists of game data records and two string-to-string dictionaries, one for EN and one for
 * KR, each starting empty. The properties return the backing collections themselves rather than
 * copies, so any change a caller makes is seen by every other reader. Download returns an empty
 * string for any version argument.
 */
using System.Collections.Generic;
using BELNEZA.Client.Gamedata;
using UnityEngine;
using System;
using BestHTTP;

public class OfflineDataManager
{
	#region Data Fields

	private List<PropertyData> _properties = new List<PropertyData>();
	private List<AbilityData> _abilities = new List<AbilityData>();
	private List<CharacterData> _characters = new List<CharacterData>();
	private List<EvolutionData> _evolution = new List<EvolutionData>();
	private List<StatData> _stats = new List<StatData>();
	private List<ConstantData> _constants = new List<ConstantData>();
	private List<BattleData> _battles = new List<BattleData>();
	private List<ExperienceData> _characterExperience = new List<ExperienceData>();
	private Dictionary<string,string> _locidsen = new Dictionary<string, string>();
	private Dictionary<string,string> _locidskr = new Dictionary<string,string>();

	#endregion

	#region Public Properties

	public List<PropertyData> Properties {
		get
		{
			return _properties;
		}
	}

	public List<AbilityData> Abilities {
		get
		{
			return _abilities;
		}
	}

	public List<CharacterData> Characters {
		get
		{
			return _characters;
		}
	}

	public List<EvolutionData> Evolution {
		get
		{
			return _evolution;
		}
	}

	public List<StatData> Stats {
		get
		{
			return _stats;
		}
	}

	public List<ConstantData> Constants {
		get
		{
			return _constants;
		}
	}

	public List<BattleData> Battles {
		get
		{
			return _battles;
		}
	}

	/// <summary>
	/// Returns the same list instance that the class holds, so callers edit the stored experience
	/// data directly.
	/// </summary>
	public List<ExperienceData> CharacterExperiecne {
		get
		{
			return _characterExperience;
		}
	}

	/// <summary>
	/// The EN and KR dictionaries use the default case-sensitive comparer.
	/// </summary>
	public Dictionary<string,string> LocIDsEN {
		get
		{
			return _locidsen;
		}
	}

	public Dictionary<string,string> LocIDsKR {
		get
		{
			return _locidskr;
		}
	}
	#endregion Data Fields

	#region Data Methods

	public void ReadData(string jsonstring) {
	}



	#endregion Data Methods

	#region Offline Data Methods

	public static string Download(string version) {
		return string.Empty;
	}

	public void DownloadAndParse(string version, Action<bool> callback, bool bypass = false, bool parse = true) {
		
	}

	private static void SaveLocal(string version, string jsonstring) {
		
	}

	void ParseToData(string jsonstring) {
		
	}

	#endregion Offline Data Methods
}
