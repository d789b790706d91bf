/*
 * Animates page changes: FadeOut plays, the caller's callback runs once it ends, then FadeIn is
 * triggered.
 */
using System;
using UnityEngine;
using BELNEZA.Keystone;

public class BookLayoutBaseController : MonoBehaviour
{
    public Animator LayoutAnim = null;

    public void ChangePage(Action onFadeOut)
    {
        StartCoroutine(LayoutAnim.TriggerWithCallback("FadeOut", () =>
        {
            if (onFadeOut != null)
                onFadeOut();

            LayoutAnim.SetTrigger("FadeIn");
        }));
    }

    /// <summary>
    /// This overload passes the callback a continuation, so FadeIn waits until the caller invokes
    /// it.
    /// </summary>
    public void ChangePage(Action<Action> onFadeOut)
    {
        StartCoroutine(LayoutAnim.TriggerWithCallback("FadeOut", () =>
        {
            if (onFadeOut != null)
                onFadeOut(() =>
                {
                    LayoutAnim.SetTrigger("FadeIn");
                });
        }));
    }
}
