/*
 * Caches the list of events from the event service and forwards match and leaderboard requests to
 * it. ListEvents fills the cache that GetCurrentEvent reads, so it must have succeeded first;
 * before that _events is null. The three request wrappers pass either the error with a null result
 * or a null error with the result.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;

public class EventManager : MonoBehaviour
{
    private static EventManager _instance;

    public static EventManager Instance
    {
        get { return _instance; }
    }

    private List<EventInfo> _events;
    public List<EventInfo> Events
    {
        get { return _events; }
    }

    public void Awake()
    {
        _instance = this;
    }

    public void ListEvents(Action<List<EventInfo>> callback)
    {
        ClientManager.Instance.EventService.ListEvents((ResponseError err, List<EventInfo> events) =>
        {
            // On error the callback is never invoked and the cached list keeps its previous value.
            if (err != null)
            {
                return;
            }
            _events = events;
            callback(events);
        });
    }

    /// <summary>
    /// The current UTC time and the user's time zone are tested against each event in list order.
    /// The first available event wins, and null means none is running.
    /// </summary>
    public EventInfo GetCurrentEvent()
    {
        double time = ClientManager.Instance.GetUTCTime();
        int userTimeZone = ClientManager.Instance.User.TimeZone;
        for (int i = 0; i < _events.Count; i++)
        {
            if (_events[i].isAvailable(time, userTimeZone))
            {
                return _events[i];
            }
        }
        return null;
    }

    public void RequestMatch(string characterId, Action<ResponseError, MatchStartResponse> callback)
    {
        ClientManager.Instance.EventService.RequestMatch(characterId, (ResponseError err, MatchStartResponse res) =>
        {
            if (err != null)
            {
                callback(err, null);
                return;
            }
            callback(null, res);
        });
    }
    
    public void CompleteMatch(string characterId, int battleResult, Action<ResponseError, MatchCompleteResponse> callback)
    {
        ClientManager.Instance.EventService.CompleteMatch(characterId, battleResult, (ResponseError err, MatchCompleteResponse res) =>
        {
            if (err != null)
            {
                callback(err, null);
                return;
            }
            callback(null, res);
        });
    }

    public void GetLeaderboard(Action<ResponseError, LeaderboardWrapper> callback)
    {
        ClientManager.Instance.EventService.GetLeaderboard((ResponseError err, LeaderboardWrapper res) =>
        {
            if (err != null)
            {
                callback(err, null);
                return;
            }
            callback(null, res);
        });
    }
}
