/*
 * Drives one turn-order ribbon: it shows an actor's portrait and status icons, follows that
 * actor's events and animates its own position when the ribbon bar moves it. UpdateWidget moves
 * the event subscription to a new actor, and OnDestroy drops it.
 */
using System;
using System.Collections;
using BELNEZA.Client.Model;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	public class RibbonController : MonoBehaviour, IBattleActorListener
	{
		public Image Portrait;
		public Image StatusIcon;
		public Image OpponentIcon;
		public AnimationCurve MoveCurve;
		public Image DeadIcon;
		public Image TargetIcon;
		private Action _onComplete;
		public int Index;
		private ActorController _actor;
		/// <summary>
		/// A null actor leaves the current actor, subscription and portrait unchanged.
		/// </summary>
		public void UpdateWidget(ActorController actor, Sprite sprite)
		{
			if (actor == null)
			{
				return;
			}
			if (this._actor != null)
			{
				this._actor.UnregisterActorEventHandlers(this);
			}
			this._actor = actor;
			this._actor.RegisterActorEventHandlers(this);
			this.Portrait.sprite = sprite;
			this.UpdateAllIcons();
		}
		public void OnActorEvent(ActorController a, ActorController.ActorEventArgs args)
		{
			if (a == null)
			{
				return;
			}
			switch (args.ActorEvent)
			{
			case ActorController.ActorEvents.TARGETED:
			case ActorController.ActorEvents.KILLED:
			case ActorController.ActorEvents.REVIVE:
				this.UpdateAllIcons();
				return;
			case ActorController.ActorEvents.STUNNED:
				this.UpdateStunIcon();
				return;
			default:
				return;
			}
		}
		/// <summary>
		/// Stopping all coroutines cancels any move in progress, and the cancelled move's
		/// onComplete is never called; the new move starts from wherever the ribbon is now.
		/// </summary>
		public void MoveTo(Vector3 target, Action onComplete)
		{
			base.StopAllCoroutines();
			base.StartCoroutine(this.MoveRoutine(this.MoveCurve, target, 0.25f, onComplete));
		}
		/// <summary>
		/// Interpolates from the start position by curve.Evaluate(t / duration). The last frame can
		/// pass 1: a duration of 0.25 with 0.1 s frames evaluates at 1.2, so the position is then
		/// set exactly to target.
		/// </summary>
		private IEnumerator MoveRoutine(AnimationCurve curve, Vector3 target, float duration, Action onComplete)
		{
			float t = 0f;
			Vector3 start = base.transform.localPosition;
			while (t < duration)
			{
				yield return null;
				t += Time.deltaTime;
				Vector3 delta = target - start;
				base.transform.localPosition = start + delta * curve.Evaluate(t / duration);
			}
			base.transform.localPosition = target;
			if (onComplete != null)
			{
				onComplete();
			}
			yield break;
		}
		private void UpdateAllIcons()
		{
			this.UpdateTargetIcon();
			this.UpdateDeadIcon();
			this.UpdateStunIcon();
			this.UpdateOpponentIcon();
		}
		/// <summary>
		/// Shows only for a living actor owned by "opponent".
		/// </summary>
		private void UpdateOpponentIcon()
		{
			bool active = false;
			if (this._actor != null)
			{
				active = (this._actor.OwnerID == "opponent" && !this._actor.Dead);
			}
			this.OpponentIcon.gameObject.SetActive(active);
		}
		/// <summary>
		/// Player characters never show the target icon; others show it while targeted and alive.
		/// </summary>
		private void UpdateTargetIcon()
		{
			bool active = false;
			if (this._actor != null && !this._actor.IsPC())
			{
				active = (this._actor.Targeted && !this._actor.Dead);
			}
			this.TargetIcon.gameObject.SetActive(active);
		}
		private void UpdateDeadIcon()
		{
			bool active = false;
			if (this._actor != null)
			{
				active = this._actor.Dead;
			}
			if (this.DeadIcon.gameObject.activeSelf == active)
			{
				return;
			}
			this.DeadIcon.gameObject.SetActive(active);
		}
		private void UpdateStunIcon()
		{
			bool active = false;
			if (this._actor != null)
			{
				active = this._actor.Stunned;
			}
			if (this.StatusIcon.gameObject.activeSelf == active)
			{
				return;
			}
			this.StatusIcon.gameObject.SetActive(active);
		}
		public void OnDestroy()
		{
			if (this._actor != null)
			{
				this._actor.UnregisterActorEventHandlers(this);
			}
		}
	}
}
