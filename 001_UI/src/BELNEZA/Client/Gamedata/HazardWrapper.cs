/*
 * Hazard records looked up by their string primary key.
 */
namespace BELNEZA.Client.Gamedata 
{
	public class HazardWrapper : BaseGameData<HazardData, string> 
	{
		public void Foo() { }
	}
}
