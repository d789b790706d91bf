/*
 * Base for text shown over the battle: Init stores the owning actor, sets the label's text and, in
 * one overload, its color, and moves the object to the given world position.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class IndicatorBase : MonoBehaviour
{
    public Text TextComponent;


    private ActorController _root;
    public virtual void Init(ActorController a,  string text, Vector3 worldPos)
    {
        _root = a;
        TextComponent.text = text;
        transform.position = worldPos;
    }

    public virtual void Init(ActorController a, string text, Vector3 worldPos, Color c)
    {
        _root = a;
        TextComponent.text = text;
        TextComponent.color = c;
        transform.position = worldPos;
    }
}
