/*
 * Declares a HUD controller that inherits BookHudBaseController and adds no members of its own.
 */
using Cardificer;
using BELNEZA.Events;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using UnityEngine;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.UI;

namespace UI
{
    public class AchievementsHudController : BookHudBaseController
    {
    }
}
