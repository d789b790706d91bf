/*
 * Keeps a per-id list of listeners in two separate tables, one for parameterless callbacks and one
 * for callbacks that take an object, and calls them when an id is broadcast. Registering creates
 * the list on first use and ignores a delegate already present, judged by delegate equality, so
 * the same method on the same target is added once. Broadcasting an id that has no parameterless
 * list falls through to the object listeners, passing null.
 */
using System;
using System.Collections.Generic;

namespace BELNEZA.Events
{
	public class GameEventsManager
	{
		private static GameEventsManager _instance;
		
		private Dictionary<string, List<Action>> _actions = new Dictionary<string, List<Action>>();
		private Dictionary<string, List<Action<object>>> _configActions = new Dictionary<string, List<Action<object>>>();

		public GameEventsManager()
		{
		}
		
		public static GameEventsManager Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new GameEventsManager();
				}
				return _instance;
			}
		}
		
		public void RegisterListener(string id, Action action)
		{
			if (!_actions.ContainsKey(id))
			{
				List<Action> actions = new List<Action>();
				_actions.Add(id, actions);
			}
			
			if(_actions[id] == null) _actions[id] = new List<Action>();
			
			if (!_actions[id].Contains(action))
			{
				_actions[id].Add(action);
			}
		}

		public void RegisterListener(string id, Action<object> action)
		{
			if (!_configActions.ContainsKey(id))
			{
				List<Action<object>> actions = new List<Action<object>>();
				_configActions.Add(id, actions);
			}
			
			if(_configActions[id] == null) _configActions[id] = new List<Action<object>>();
			
			if (!_configActions[id].Contains(action))
			{
				_configActions[id].Add(action);
			}
		}
		
		public void UnregisterListener(string id, Action action)
		{
			if (!_actions.ContainsKey(id) || _actions[id] == null || !_actions[id].Contains(action))
			{
				return;
			}
			
			_actions[id].Remove(action);
		}
		
		public void UnregisterListener(string id, Action<object> action)
		{
			if (!_configActions.ContainsKey(id) || _configActions[id] == null || !_configActions[id].Contains(action))
			{
				return;
			}
			
			_configActions[id].Remove(action);
		}

		public void BroadcastMessage(string id)
		{
			// The fallback runs only when no parameterless list exists for the id. Once a list has
			// been created, even if it is later emptied, object listeners are not reached from
			// this overload. For example, an id registered only through Action<object> receives
			// null here.
			if (!_actions.ContainsKey(id) || _actions[id] == null)
			{
				BroadcastMessage(id, null);
				return;
			}
			
			List<Action> actions = _actions[id];
			for(int i = 0; i < actions.Count; i++)
			{
				if (actions[i] != null)
				{
					actions[i]();
				}
			}
		}

		public void BroadcastMessage(string id, object config)
		{
			if (!_configActions.ContainsKey(id) || _configActions[id] == null)
			{
				// Broadcasting an id with no listeners does nothing.
				return;
			}
			
			List<Action<object>> configActions = _configActions[id];
			for(int i = 0; i < configActions.Count; i++)
			{
				if (configActions[i] != null)
				{
					configActions[i](config);
				}
			}
		}
	}
}
