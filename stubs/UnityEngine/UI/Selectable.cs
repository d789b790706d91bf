// Stand-in for Unity's UnityEngine.UI (uGUI) widgets: Selectable, Button, Toggle, ToggleGroup, Slider, InputField, ScrollRect. They keep their values and fire their events; there is no pointer input.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        [SerializeField] private bool m_Interactable = true;
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public Graphic targetGraphic { get; set; }
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick ??= new ButtonClickedEvent(); set => m_OnClick = value; }
    }

    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        [SerializeField] private bool m_IsOn;
        [SerializeField] private ToggleGroup m_Group;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public ToggleGroup group { get => m_Group; set { m_Group = value; if (m_IsOn) m_Group?.NotifyToggleOn(this); } }
        public bool isOn { get => m_IsOn; set => Set(value, true); }

        internal void Set(bool value, bool notify)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (value) m_Group?.NotifyToggleOn(this);
            if (notify) onValueChanged.Invoke(value);
        }
    }

    /// <summary>Turning one member on turns the others off (members are the toggles whose group is this one).</summary>
    public class ToggleGroup : UIBehaviour
    {
        private IEnumerable<Toggle> Members() => Object.FindObjectsOfType<Toggle>().Where(t => t.group == this);
        internal void NotifyToggleOn(Toggle on) { foreach (var t in Members().ToList()) if (t != on) t.Set(false, true); }
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private bool m_WholeNumbers;
        [SerializeField] private float m_Value;
        public SliderEvent onValueChanged = new SliderEvent();

        public float value { get => m_Value; set => Set(value, true); }

        private void Set(float input, bool notify)
        {
            float v = Mathf.Clamp(input, Mathf.Min(m_MinValue, m_MaxValue), Mathf.Max(m_MinValue, m_MaxValue));
            if (m_WholeNumbers) v = Mathf.Round(v);
            if (m_Value == v) return;
            m_Value = v;
            if (notify) onValueChanged.Invoke(v);
        }
    }

    public class InputField : Selectable
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [SerializeField] private string m_Text = "";
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public int characterLimit { get; set; }
        public bool wasCanceled { get; private set; }
        public bool isFocused { get; private set; }

        public string text
        {
            get => m_Text;
            set
            {
                string v = value ?? "";
                if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
                if (m_Text == v) return;
                m_Text = v;
                onValueChanged.Invoke(v);
            }
        }

        /// <summary>
        /// Focus is set at once here. Unity's InputField only gains focus on a later frame, so
        /// isFocused is still false right after this call.
        /// </summary>
        public void ActivateInputField() { isFocused = true; wasCanceled = false; }
    }

    public class ScrollRect : UIBehaviour
    {
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }
        [SerializeField] private Vector2 m_NormalizedPosition = new Vector2(0f, 1f);
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();
        public RectTransform content;
        public RectTransform viewport;

        public Vector2 normalizedPosition
        {
            get => m_NormalizedPosition;
            // The value is only clamped to 0..1 and stored, and the event fires at once; content
            // and viewport are never moved or read. Unity's ScrollRect moves the content from this
            // value and reads the value back from where the content is.
            set { var v = new Vector2(Mathf.Clamp01(value.x), Mathf.Clamp01(value.y)); if (v == m_NormalizedPosition) return; m_NormalizedPosition = v; onValueChanged.Invoke(v); }
        }
        public float verticalNormalizedPosition { get => m_NormalizedPosition.y; set => normalizedPosition = new Vector2(m_NormalizedPosition.x, value); }
    }
}
