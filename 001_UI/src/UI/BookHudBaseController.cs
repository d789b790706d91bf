using UnityEngine;

namespace UI
{
    /// <summary>
    /// Base class for HUD controllers in BookMode.
    /// </summary>
    public class BookHudBaseController : MonoBehaviour
    {
        /// <summary>
        /// Set by Init; null until Init runs.
        /// </summary>
        protected BookModeController _bookController = null;
        protected BookMode.Config _modeConfig = null;

        /// <summary>
        /// Initialize the HUD.
        /// </summary>
        /// <param name="controller">Reference to the BookModeController.</param>
        /// <param name="modeConfig">BookMode configuration.</param>
        public void Init(BookModeController controller, BookMode.Config modeConfig, System.Action onReady)
        {
            _bookController = controller;
            _modeConfig = modeConfig;
            this.SetUpBookLayout(onReady);
        }

        /// <summary>
        /// Set up the layouts and colliders in the HUD.  Automatically called in the Init function.
        /// A HUD with no layout of its own is ready at once (BookMode waits for onReady).
        /// </summary>
        public virtual void SetUpBookLayout(System.Action onReady)
        {
            if (onReady != null)
            {
                onReady();
            }
        }

        /// <summary>
        /// Called by BookModeController when camera sequences are finished playing to enable input of the book's UI.
        /// </summary>
        public virtual void OnReady()
        {

        }
    }
}
