/*
 * Gem records looked up by their string primary key.
 */
namespace BELNEZA.Client.Gamedata
{
    public class GemWrapper : BaseGameData<GemData, string>{}
}
