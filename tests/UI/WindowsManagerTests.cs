/*
 * Tests WindowsManager's opening, closing and fading of windows, and ScrollView's filling and
 * reuse of cells. Prefabs are registered as resources under ui_bundle/ and loaded through the
 * AssetManager on the Core object. Each test runs frames with Player to let Start, destruction and
 * coroutines happen. NumberList acts as the scroll view's delegate and records which indices it
 * was asked to fill.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BELNEZA;
using BELNEZA.Keystone.UI;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Tests.UI
{
    /// <summary>A popup that records its life cycle.</summary>
    public class RecordingPopup : WindowController
    {
        /// <summary>
        /// Each flag is set after the base call, so it shows the base hook ran all the way through.
        /// </summary>
        public bool Started, DestroyRan;
        protected override void Start() { base.Start(); Started = true; }
        public override void OnDestroy() { base.OnDestroy(); DestroyRan = true; }
    }

    public class NumberCell : ScrollViewCell
    {
        /// <summary>
        /// Stays -1 until SetCell fills the cell, so a reused cell shows the index it was last
        /// given.
        /// </summary>
        public int Index = -1;
    }

    /// <summary>A list of Count numbered cells.</summary>
    public class NumberList : MonoBehaviour, IScrollViewDelegate
    {
        public int Count;
        /// <summary>
        /// Holds indices in the order SetCell was called. Tests clear it between steps.
        /// </summary>
        public List<int> Filled = new List<int>();
        public int CellCount() => Count;
        public string GetCellPath(int index) => "UI/Test/NumberCell";
        public void SetCell(int index, ScrollViewCell cell) { Filled.Add(index); cell.GetComponent<NumberCell>().Index = index; }
    }

    /// <summary>Windows and lists through WindowsManager and ScrollView, on assets loaded by AssetManager.</summary>
    public class WindowsManagerTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "ui-tests-" + Guid.NewGuid().ToString("N"));
        readonly WindowsManager wm;

        public WindowsManagerTests()
        {
            Player.Reset();
            Application.SetPersistentDataPath(dir);
            new GameObject("Core").AddComponent<AssetManager>();
            wm = new WindowsManager();
        }

        public void Dispose()
        {
            Player.Reset();
            // The folder stays in the temp folder: the analytics SDK's threads may still save this test's events into it.
        }

        /// <summary>
        /// Every prefab is 300 wide with the given height. The scroll view's layout is worked out
        /// from these heights.
        /// </summary>
        static GameObject Prefab(string name, float height)
        {
            var go = new GameObject(name, typeof(RectTransform));
            ((RectTransform)go.transform).sizeDelta = new Vector2(300f, height);
            return go;
        }

        [Fact]
        public void PopupOpensOnItsLayerAndCloseDestroysItAndRunsItsAction()
        {
            GameObject prefab = Prefab("RecordingPopup", 400f);
            GameObject ok = Prefab("Ok", 50f);
            ok.transform.SetParent(prefab.transform, false);
            prefab.AddComponent<RecordingPopup>().ActionButtons.Add(ok.AddComponent<Button>());
            // Registered with the ui_bundle/ prefix while opened by its plain path, matching how
            // OpenWindow looks assets up.
            Resources.Register("ui_bundle/UI/Test/RecordingPopup", prefab);

            Assert.Same(wm, WindowsManager.Instance);
            GameObject window = wm.OpenWindow("UI/Test/RecordingPopup", UILayer.POPUP);
            RecordingPopup popup = window.GetComponent<RecordingPopup>();
            Assert.True(wm.IsWindowOpen("UI/Test/RecordingPopup"));
            Assert.Equal(1, wm.ActiveWindows(UILayer.POPUP));

            bool acted = false;
            popup.SetUpActions(new List<Action> { () => acted = true });
            // Start runs only on the next frame, so Started and TopMostWindow are checked after
            // one.
            Player.Frame();
            Assert.True(popup.Started);
            Assert.True(popup.TopMostWindow);

            // Pressing the button runs the action and closes the window at once.
            popup.ActionButtons[0].onClick.Invoke();
            Assert.True(acted);
            Assert.False(wm.IsWindowOpen("UI/Test/RecordingPopup"));
            Player.Frame();
            // The object is destroyed one frame later. Comparing with null uses Unity's
            // destroyed-object equality, while the reference can still be read for DestroyRan.
            Assert.True(popup == null);
            Assert.True(popup.DestroyRan);
            Assert.Equal(0, wm.ActiveWindows(UILayer.POPUP));
        }

        [Fact]
        public void FadeOutShowsTheLoadingViewAndFadeInCallsBack()
        {
            bool fadedOut = false, fadedIn = false;
            wm.FadeOutToLoadingView(() => fadedOut = true, null, true);
            Assert.True(Player.RunUntil(() => fadedOut, 60));
            Assert.True(wm.Fading());
            // During a fade, input is blocked.
            Assert.True(wm.BlockingInput);

            GameObject screen = wm.OpenWindow("UI/16.0_FTUE/16.1_TitleScreen", UILayer.SCREEN);
            // The Clone suffix shows the screen was instantiated from a loaded prefab.
            Assert.Equal("16.1_TitleScreen(Clone)", screen.name);
            wm.FadeInFromLoadingView(() => fadedIn = true);
            Assert.True(Player.RunUntil(() => fadedIn, 60));
            Assert.False(wm.Fading());
            Assert.False(wm.BlockingInput);

            // Closing is immediate in the count, but the object is gone only after the next frame.
            wm.CloseAllWindows(UILayer.SCREEN);
            Player.Frame();
            Assert.True(screen == null);
            Assert.Equal(0, wm.ActiveWindows(UILayer.SCREEN));
        }

        [Fact]
        public void ScrollViewFillsTheVisibleCellsFromItsDelegateAndRecyclesThem()
        {
            GameObject cellPrefab = Prefab("NumberCell", 100f);
            cellPrefab.AddComponent<NumberCell>();
            Resources.Register("ui_bundle/UI/Test/NumberCell", cellPrefab);

            GameObject list = Prefab("List", 250f);
            GameObject content = Prefab("Content", 0f);
            content.transform.SetParent(list.transform, false);
            list.AddComponent<ScrollRect>().content = (RectTransform)content.transform;
            ScrollView view = list.AddComponent<ScrollView>();
            NumberList source = list.AddComponent<NumberList>();
            source.Count = 5;
            view.Delegate = source;
            bool? dragging = null;
            view.IsDragging += d => dragging = d;

            Player.Frame();
            // The list is 250 tall with 100-tall cells. Cells 0, 1 and 2 cover 0 to 300, so three
            // are filled, and the third sits at -200.
            Assert.Equal(new[] { 0, 1, 2 }, source.Filled);
            Assert.Equal(3, content.transform.childCount);
            Assert.Equal(-200f, ((RectTransform)content.transform.GetChild(2)).anchoredPosition.y);
            // Five cells at 100 make 500 of content. Over a 250 view, that gives 2 pages.
            Assert.Equal(2, view.PageCount);

            source.Filled.Clear();
            // Scrolling to the end fills only indices 3 and 4. Cells are reused, so the content
            // still has three children, and the view is now on page 1.
            view.ScrollToIndex(4);
            Assert.Equal(new[] { 3, 4 }, source.Filled);
            Assert.Equal(3, content.transform.childCount);
            Assert.Equal(1, view.CurrentPage);

            source.Count = 2;
            source.Filled.Clear();
            // After Count drops to 2, SetDirty makes the next frame refill from the top: indices 0
            // and 1, page 0.
            view.SetDirty();
            Player.Frame();
            Assert.Equal(new[] { 0, 1 }, source.Filled);
            Assert.Equal(0, view.CurrentPage);

            // Starting a drag raises IsDragging with true.
            view.OnBeginDrag(null);
            Assert.True(dragging);
        }
    }
}
