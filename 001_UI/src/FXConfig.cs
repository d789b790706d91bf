/*
 * Keeps an editor colour and texture entry for each FXTrack subclass found by reflection in the
 * loaded assemblies, rebuilt on Awake and on Reset. The texture lookups turn each stored type name
 * back into a Type and return the texture of the first match.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Reflection;

[ExecuteInEditMode]
[System.Serializable]
public class FXConfig : MonoBehaviour
{
	[System.Serializable]
	public class TrackConfig
	{
		public string track_Id;
		public Color track_header_color;
		public Color track_body_color;
		
		[System.NonSerialized]
		public Texture2D track_header_texture;
		
		[System.NonSerialized]
		public Texture2D track_body_texture;
		
		public TrackConfig()
		{
			track_Id = string.Empty;
			track_header_color = Color.white;
			track_body_color = Color.white;
		}
	}

	public List<TrackConfig> trackInfo = new List<TrackConfig>();
	
	public void Awake()
	{
		BuildTrackList();
	}
	
	public void Reset()
	{
		BuildTrackList();
	}
	
	private bool DoesTrackExist(Type t)
	{
		for(int i=0; i<trackInfo.Count; ++i) {
			if(trackInfo[i].track_Id == t.ToString()) {
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Scans every type in every loaded assembly. For each subclass of FXTrack that DoesTrackExist
	/// does not report, it appends an entry with white colours; existing entries keep their
	/// colours.
	/// </summary>
	public void BuildTrackList()
	{
		Type baseType = typeof(FXTrack);
		
		Assembly [] loadedAssemblies = AppDomain.CurrentDomain.GetAssemblies();
		foreach(Assembly assem in loadedAssemblies) {
			Type[] contained_types = assem.GetTypes();
			for(int j=0; j<contained_types.Length; ++j) {
				if(contained_types[j].IsSubclassOf(baseType) && !DoesTrackExist(contained_types[j])) {
					TrackConfig tc = new TrackConfig();
					tc.track_Id = contained_types[j].FullName;
					trackInfo.Add(tc);
				}
			}
		}
	}
	
	public Texture2D GetHeaderTexture(Type t)
	{
		for(int i=0; i<trackInfo.Count; ++i) {
			// A name that Type.GetType cannot resolve gives null, which matches no track type.
			// When nothing matches, the lookup returns null.
			Type match_info = System.Type.GetType(trackInfo[i].track_Id);
			if(match_info == t) {
				return trackInfo[i].track_header_texture;
			}
		}
		
		return null;
	}

	public Texture2D GetBodyTexture(Type t)
	{
		for(int i=0; i<trackInfo.Count; ++i) {
			Type match_info = System.Type.GetType(trackInfo[i].track_Id);
			if(match_info == t) {
				return trackInfo[i].track_body_texture;
			}
		}
		
		return null;
	}
}
