/*
 * Declares a chat cell type that inherits ChatCellBaseController unchanged.
 */
using BELNEZA.Keystone.UI;
using BELNEZA.Client.Service;
using BELNEZA.Client;
using BELNEZA.Client.Model;

namespace UI
{
	public class ChatCellUserController : ChatCellBaseController
	{
	}
}
