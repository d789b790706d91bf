using UnityEngine;


namespace BELNEZA.Keystone.DynamicAI
{
	/// <summary>
	/// Most often "constants" refers to any variable that cannot be reset while the application is running.
	/// Despite this particular class being called "Constants", this is not the case, but the category will be reserved 
	/// just for these kind of 'vars'
	/// </summary>
	public class AIConstants
	{
		/// <summary>
		/// These are paths under a Resources folder, passed to Resources.LoadAll, so the trailing
		/// slash and the folder names must match the project layout.
		/// </summary>
		public const string AI_TASKS_PATH = "DynamicAI/Tasks/";
		public const string AI_WEIGHTINGS_PATH = "DynamicAI/Weightings/";
	}
}
