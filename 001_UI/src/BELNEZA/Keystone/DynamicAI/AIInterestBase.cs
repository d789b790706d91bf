using UnityEngine;


namespace BELNEZA.Keystone.DynamicAI
{	
	/// <summary>
	/// Base class for hooking into AI processing. Must be attached a Monobehaviour to exist in a Scene. 
	/// In theory, no required behaviour. 
	/// </summary>
	public abstract class AIInterestBase
	{
	}
}
