/*
 * Property records looked up by their string primary key.
 */
namespace BELNEZA.Client.Gamedata 
{
	public class PropertyWrapper : BaseGameData<PropertyData, string> 
	{
		public void Foo() { }
	}
}
