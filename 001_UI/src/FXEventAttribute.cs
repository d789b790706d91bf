using System;

/// <summary>
/// Restricts FXEvent types to *FXTrack types
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class FXEventAttribute:Attribute
{
	/// <summary>
	/// One attribute per allowed track type; a class may carry several.
	/// </summary>
	System.Type fxTrackTypeRequired;
	
	public FXEventAttribute(System.Type trackClass)
	{
		fxTrackTypeRequired = trackClass;
	}
	
	public System.Type FXTrackRequired{ get{ return fxTrackTypeRequired;}}
}
