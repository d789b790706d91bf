/*
 * Plays a character portrait's reactions. Init loads five sprites that share one resource path.
 * Cast and hit clips interrupt whatever is playing, and afterwards the portrait settles on the
 * focus or idle clip, depending on the last SetFocus value.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using BELNEZA.Keystone;

namespace UI
{
	public class PlayerImageController : MonoBehaviour
	{
		public Animation ImageAnim;
		public Image Idle;
		public Image Blink;
		public Image Hit;
		public Image Focus;
		public Image Casting;

        private bool _focus;
        private bool _animating;

        public void Init(string name)
		{
			string path = "UI/CommonIcons/Portraits/icon_profile_" + name;
			Idle.sprite = UIManager.LoadSprite(path);
			Blink.sprite = UIManager.LoadSprite(path + "_blink");
			Hit.sprite = UIManager.LoadSprite(path + "_hit");
			Focus.sprite = UIManager.LoadSprite(path + "_focus");
			Casting.sprite = UIManager.LoadSprite(path + "_casting");

            SetIdleState();
        }

        /// <summary>
        /// The new focus value is stored at once, but the clip switch waits until no cast or hit is
        /// playing.
        /// </summary>
        public void SetFocus(bool focus)
        {
            _focus = focus;
            StartCoroutine(AnimateWaitRoutine(SetIdleState));
        }

		public void TriggerCast()
		{
            _animating = true;
            // Cancels any pending focus wait; the callback's SetIdleState still honours the stored
            // focus value.
            StopAllCoroutines();
            ImageAnim.Stop();
            StartCoroutine(ImageAnim.PlayWithCallback("ProfileCasting", () =>
            {
                _animating = false;
                SetIdleState();
            }));
		}

		public void TriggerHit()
		{
            _animating = true;
            StopAllCoroutines();
            ImageAnim.Stop();
			StartCoroutine(ImageAnim.PlayWithCallback("ProfileHit", () =>
            {
                _animating = false;
                SetIdleState();
            }));
		}
        
		/// <summary>
		/// Polls once per frame until _animating clears, then runs the callback.
		/// </summary>
		private IEnumerator AnimateWaitRoutine(System.Action callback)
        {
            while (_animating)
            {
                yield return null;
            }

            if(callback != null)
            {
                callback();
            }
        }


		// Call this after a cast or hit to stop animation

		private void SetIdleState()
		{
			if(ImageAnim == null)
            {
                return;
            }
            
            ImageAnim.Stop();
			if (_focus)
			{
				ImageAnim.Play("ProfileFocus");
			}
			else
			{
				ImageAnim.Play("ProfileIdle");
			}
		}
	}
}
