/*
 * Login options popup: each button sets a login flag on Setup, starts LoginManager's login with no
 * title-text callback, then closes the window.
 */
using UnityEngine;
using BELNEZA.Keystone.UI;
using UI;
using BELNEZA.Client;

namespace UI
{    
    public class LoginOptionsController : WindowController
	{
        public void Init()
        {     
        }

        public void LoginFacebook()
        {
            Setup.FacebookLogin = true;
            LoginManager.Instance.Login(null);
            Close();
        }

        public void LoginGoogle()
        {
            Setup.GameCenterLogin = true;
            LoginManager.Instance.Login(null);
            Close();
        }
	}
}
