using UnityEngine;


namespace BELNEZA.Keystone.DynamicAI
{
	/// <summary>
	/// STRICTLY USED FOR INVENTORY ATTRIBUTES
	///
	/// Not used anywhere else yet.
	/// </summary>
	[System.Serializable]
	public class AIAttribute 
	{
		public string ID;
		public AIAttributeCurve Curve = new AIAttributeCurve();
		
		public AIAttribute(string id)
		{
			ID = id;
		}
	}
	
	/// <summary>
	/// Special case class.
	/// 
	/// For animation curves that wraps animation curves that don't have ranged min/max so we can
	/// preserve consistent designer-driven settings.
	/// </summary>
	[System.Serializable]
	public class AIAttributeCurve
	{
		public AnimationCurve Curve;
		
		public float Evaluate(float n)
		{
			return Curve.Evaluate(n);
		}
		
		public int Evaluate(int n)
		{
			// The cast truncates toward zero, so 2.7 becomes 2; values within float tolerance
			// of a whole number are taken as that whole number.
			float value = Evaluate((float)n);
			float nearest = Mathf.Round(value);
			return Mathf.Approximately(value, nearest) ? (int)nearest : (int)value;
		}
	}
}
