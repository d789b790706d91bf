/*
 * Item type records looked up by their integer primary key.
 */
namespace BELNEZA.Client.Gamedata
{
    public class ItemTypesWrapper : BaseGameData<ItemTypeData, int>
    {
        
    }
}
