using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace BELNEZA {

	/// <summary>
	/// Static wrapper over the engine logger that filters by channel and by editor_showDebug, so
	/// call sites need no build checks of their own.
	/// </summary>
	public static class Debug {
 
		public static bool dSYMenabled = true;
		public static bool autoTestEnabled = false;
		public static bool internalProfilerEnabled = false;

		/// <summary>
		/// Holds message and stack trace as alternating entries, so the count is always even while
		/// only HandleLog appends.
		/// </summary>
		public static List<string> logList = new List<string>();
		public static bool editor_showDebug = true;

		/// <summary>
		/// Returns true if this is a development build.
		/// </summary>
		public static bool isDebugBuild {
			get {
				return UnityEngine.Debug.isDebugBuild;
			}	
		}

		/// <summary>
		/// Initializes the Debug system. Clears the tail of log and initializes all the other debug systems.
		/// </summary>
		public static void Initialize()
		{
			logList.Clear();
			DebugChannelManager.Init();
		}

		/// <summary>
		/// Enables the debug from Editor.
		/// </summary>
		/// <param name="debug">If set to <c>true</c> debug.</param>
		public static void EnableEditorDebug(bool debug)
		{
			UnityEngine.Debug.Log("Debug Enabled: " + debug);
			editor_showDebug = debug;
		}

		/// <summary>
		/// Method responsible for adding the debug message to logList.
		/// </summary>
		/// <param name="logString">Log message.</param>
		/// <param name="stackTrack">Stack trace.</param>
		/// <param name="type">Type.</param>
		private static void HandleLog(string logString, string stackTrack, LogType type) 
		{
			// Removing two entries drops one message and its stack trace together, which keeps the
			// pairing; the list tops out at 200 entries, or 100 messages.
			if (logList.Count >= 200) 
			{
				logList.RemoveRange(0, 2);
			}

			logList.Add(logString);
			logList.Add(stackTrack);
		}
		
		/// <summary>
		/// With neither symbol defined, the compiler drops every call to this method, and the
		/// argument expressions are never evaluated.
		/// </summary>
		[Conditional("UNITY_EDITOR")]
		[Conditional("DEVELOPMENT_BUILD")]
		public static void Log(object message, DebugChannel channel = DebugChannel.DBG_GENERAL) 
		{
			// Both the global switch and the per-channel switch must be on; turning off either one
			// mutes the channel.
			if(editor_showDebug && DebugChannelManager.ChannelEnabled(channel))
			{
				UnityEngine.Debug.Log(message);
			}
		}

		[Conditional("UNITY_EDITOR")]
		[Conditional("DEVELOPMENT_BUILD")]
		public static void Log(object message, UnityEngine.Object context, DebugChannel channel = DebugChannel.DBG_GENERAL)
		{
			if(editor_showDebug && DebugChannelManager.ChannelEnabled(channel))
			{
				UnityEngine.Debug.Log(message, context);
			}
		}

		[Conditional("UNITY_EDITOR")]
		[Conditional("DEVELOPMENT_BUILD")]
		public static void LogError(object message, DebugChannel channel = DebugChannel.DBG_GENERAL)
		{
			if(editor_showDebug && DebugChannelManager.ChannelEnabled(channel))
			{
				UnityEngine.Debug.LogError(message);
			}
		}

		[Conditional("UNITY_EDITOR")]
		[Conditional("DEVELOPMENT_BUILD")]
		public static void LogError(object message, UnityEngine.Object context, DebugChannel channel = DebugChannel.DBG_GENERAL)
		{
			if(editor_showDebug && DebugChannelManager.ChannelEnabled(channel))
			{
				UnityEngine.Debug.LogError(message, context);
			}
		}

		[Conditional("UNITY_EDITOR")]
		[Conditional("DEVELOPMENT_BUILD")]
		public static void LogWarning(object message, DebugChannel channel = DebugChannel.DBG_GENERAL)
		{
			if(editor_showDebug && DebugChannelManager.ChannelEnabled(channel))
			{
				// A null message throws here, because ToString is called before the engine sees
				// the value.
				UnityEngine.Debug.LogWarning(message.ToString());
			}
		}

		[Conditional("UNITY_EDITOR")]
		[Conditional("DEVELOPMENT_BUILD")]
		public static void LogWarning(object message, UnityEngine.Object context, DebugChannel channel = DebugChannel.DBG_GENERAL)
		{
			if(editor_showDebug && DebugChannelManager.ChannelEnabled(channel))
			{
				UnityEngine.Debug.LogWarning(message.ToString(), context);
			}
		}

		/// <summary>
		/// Not conditional and not filtered, so it logs as an error in every build, release builds
		/// included.
		/// </summary>
		public static void LogCalabash(object message)
		{
			UnityEngine.Debug.LogError(message);
		}
		
		/// <summary>
		/// Debugging Lines and Rays is a best visualization for the editor debugging.
		/// </summary>
		[Conditional("UNITY_EDITOR")]
		[Conditional("DEVELOPMENT_BUILD")]
		public static void DrawLine(Vector3 start, Vector3 end, Color color = default(Color), float duration = 0.0f, bool depthTest = true) 
		{
			// Drawing checks only the global switch; channels play no part in it.
			if(editor_showDebug)
			{
				UnityEngine.Debug.DrawLine(start, end, color, duration, depthTest);
			}
		}
		
		[Conditional("UNITY_EDITOR")]
		[Conditional("DEVELOPMENT_BUILD")]
		public static void DrawRay(Vector3 start, Vector3 dir, Color color = default(Color), float duration = 0.0f, bool depthTest = true)
		{
			if(editor_showDebug)
			{
				UnityEngine.Debug.DrawRay(start, dir, color, duration, depthTest);
			}
		}

		/// <summary>
		/// Asserts the specified condition to be true. Throws exception if condition is false.
		/// </summary>
		/// <param name="condition">If set to <c>true</c> condition.</param>
		[Conditional("UNITY_EDITOR")]
		[Conditional("DEVELOPMENT_BUILD")]
		public static void Assert(bool condition)
		{
			// Throws only while editor_showDebug is true, so turning debug off also turns asserts
			// off.
			if(editor_showDebug && !condition)
				throw new System.Exception();
		}

	}
}
