using System;
using System.Collections.Generic;
using BELNEZA.Client.Gamedata;
using UnityEngine;
using UnityEngine.SocialPlatforms;

/// <summary>
/// Mirrors the server's achievement progress to the platform's achievements (Google Play) while
/// the local user is signed in. Progress is reported only when it grows past what the platform holds.
/// </summary>
public class AchievementsManager : MonoBehaviour
{
	private static AchievementsManager _instance;
	private Dictionary<string, double> _platformProgress = new Dictionary<string, double>();

	public static AchievementsManager Instance
	{
		get { return _instance; }
	}

	void Awake()
	{
		_instance = this;
	}

	/// <summary>
	/// Loads the platform's achievements; the callback runs when they arrive, or at once when nobody is signed in.
	/// </summary>
	public void LoadAchievements(Action callback)
	{
		if (!Social.localUser.authenticated)
		{
			if (callback != null) callback();
			return;
		}
		Social.LoadAchievements((IAchievement[] achievements) =>
		{
			_platformProgress.Clear();
			if (achievements != null)
			{
				foreach (IAchievement a in achievements)
				{
					_platformProgress[a.id] = a.percentCompleted;
				}
			}
			if (callback != null) callback();
		});
	}

	public void UpdateAchievement(AchievementData data, float progress)
	{
		if (data == null || string.IsNullOrEmpty(data.GooglePlayRef) || !Social.localUser.authenticated)
		{
			return;
		}
		double known;
		if (_platformProgress.TryGetValue(data.GooglePlayRef, out known) && known >= progress)
		{
			return;
		}
		string id = data.GooglePlayRef;
		Social.ReportProgress(id, progress, (bool success) =>
		{
			if (success)
			{
				_platformProgress[id] = progress;
			}
		});
	}
}
