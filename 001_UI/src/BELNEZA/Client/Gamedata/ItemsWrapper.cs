/*
 * Item records looked up by their string primary key.
 */
namespace BELNEZA.Client.Gamedata
{
    public class ItemsWrapper : BaseGameData<ItemData, string>
    {

    }
}
