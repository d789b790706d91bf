/*
 * Checks that the book of records' menu, shown over the quests page, leads to either the quests or
 * the achievements page, and that back on the quests page returns to the hub.
 */
using BELNEZA.Keystone.UI;
using Tests.Screens;
using UI;
using Xunit;
using Mode = GameModeManager.GameModeType;

namespace Tests.Quests
{
    public class BookOfRecordsTests : HostStart
    {
        /// <summary>
        /// A page counts as shown only in BookMode, with its controller present and no fade
        /// running.
        /// </summary>
        static bool InBook<T>() where T : BookHudBaseController =>
            GameModeManager.Instance.CurrentModeType == Mode.BookMode && Find<T>() != null && !WindowsManager.Instance.Fading();

        static QuestsMenuController OpenMenu()
        {
            Assert.True(Pump(() => InBook<QuestsHudController>() && Find<QuestsMenuController>() != null), "the book of records' menu is not over the quests");
            Assert.True(WindowsManager.Instance.IsWindowOpen("UI/3.0_Quests/3_BookOfRecords"));
            return Find<QuestsMenuController>();
        }

        [Fact]
        public void TheBookOfRecordsMenuOpensTheQuestsOrTheAchievementsPage()
        {
            Find<HubContainerController>().OpenQuests();
            var menu = OpenMenu();
            var quests = Find<QuestsHudController>();
            menu.OpenQuests();
            // A different QuestsHudController instance shows that the menu opened a fresh quests
            // page rather than leaving the first one up.
            Assert.True(Pump(() => InBook<QuestsHudController>() && Find<QuestsHudController>() != quests), "the menu's quests did not open the quests page");
            Find<QuestsHudController>().OnBack();
            Assert.True(Pump(AtHub), "the quests page's back did not reach the hub");

            Find<HubContainerController>().OpenBookOfRecords();
            OpenMenu().OpenAchievements();
            Assert.True(Pump(() => InBook<AchievementsHudController>()), "the menu's achievements did not open the achievements page");
            // The menu must be gone once the achievements page is up.
            Assert.Null(Find<QuestsMenuController>());
        }
    }
}
