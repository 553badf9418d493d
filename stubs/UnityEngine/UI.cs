// Stand-in for the Unity engine (the UI components Text, Image, Button, Toggle, ToggleGroup,
// InputField, Dropdown, ScrollRect, Canvas and CanvasScaler; no rendering, no layout), used to build and
// run the scripts under Mono.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        [SerializeField] int m_SortingOrder;

        public int sortingOrder
        {
            get { return m_SortingOrder; }
            set { m_SortingOrder = value; }
        }
    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
        [SerializeField] Vector2 m_ReferenceResolution = new Vector2(800, 600);

        public Vector2 referenceResolution
        {
            get { return m_ReferenceResolution; }
            set { m_ReferenceResolution = value; }
        }
    }

    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] Color m_Color = Color.white;

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }
    }

    public class Text : Graphic
    {
        [SerializeField] string m_Text = "";

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }
    }

    public class Image : Graphic { }

    public class Selectable : UIBehaviour
    {
        [SerializeField] bool m_Interactable = true;

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick => m_OnClick;

        /// <summary>A click: onClick runs when the button is active and interactable.</summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && interactable) m_OnClick.Invoke();
        }
    }

    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] bool m_IsOn;
        [SerializeField] ToggleGroup m_Group;
        public ToggleEvent onValueChanged = new ToggleEvent();

        /// <summary>Setting it fires onValueChanged when it changes; turning it on turns the others of its group off.</summary>
        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                if (m_Group != null && (m_IsOn || !m_Group.AnyTogglesOn()))
                {
                    // A group keeps one toggle on: the last one on cannot be turned off.
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this);
                }
                onValueChanged.Invoke(m_IsOn);
            }
        }

        public ToggleGroup group
        {
            get { return m_Group; }
            set
            {
                if (m_Group != null) m_Group.toggles.Remove(this);
                m_Group = value;
                if (m_Group == null) return;
                m_Group.toggles.Add(this);
                if (m_IsOn) m_Group.NotifyToggleOn(this);
            }
        }

        internal override void AfterCopy()
        {
            if (m_Group != null) m_Group.toggles.Add(this);
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        internal readonly List<Toggle> toggles = new List<Toggle>();

        internal bool AnyTogglesOn() => toggles.Exists(t => t.isOn);

        internal void NotifyToggleOn(Toggle toggle)
        {
            foreach (Toggle other in toggles.ToArray())
                if (other != toggle) other.isOn = false;
        }
    }

    public class InputField : Selectable
    {
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] string m_Text = "";
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        /// <summary>Checks each typed character: returns it, another one, or '\0' to refuse it.</summary>
        public OnValidateInput onValidateInput { get; set; }

        public SubmitEvent onEndEdit => m_OnEndEdit;
        public OnChangeEvent onValueChanged => m_OnValueChanged;

        /// <summary>Setting it fires onValueChanged when it changes (onValidateInput is for typed characters only).</summary>
        public string text
        {
            get { return m_Text; }
            set
            {
                if (m_Text == value) return;
                m_Text = value ?? "";
                m_OnValueChanged.Invoke(m_Text);
            }
        }
    }

    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] string m_Text;

            public OptionData() { }
            public OptionData(string text) { m_Text = text; }

            public string text
            {
                get { return m_Text; }
                set { m_Text = value; }
            }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] int m_Value;
        [SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();

        public List<OptionData> options
        {
            get { return m_Options; }
            set { m_Options = value; RefreshShownValue(); }
        }

        public DropdownEvent onValueChanged => m_OnValueChanged;

        /// <summary>
        /// Setting it does nothing when it is unchanged or there are no options; otherwise it is clamped
        /// to the options and onValueChanged fires.
        /// </summary>
        public int value
        {
            get { return m_Value; }
            set
            {
                if (value == m_Value || m_Options.Count == 0) return;
                m_Value = Mathf.Clamp(value, 0, m_Options.Count - 1);
                RefreshShownValue();
                m_OnValueChanged.Invoke(m_Value);
            }
        }

        public void AddOptions(List<OptionData> options)
        {
            m_Options.AddRange(options);
            RefreshShownValue();
        }

        /// <summary>Shows the selected option's text; there is no caption drawn here, so nothing changes.</summary>
        public void RefreshShownValue() { }
    }

    public class ScrollRect : UIBehaviour
    {
        /// <summary>1 is the top, 0 the bottom; nothing scrolls here.</summary>
        public float verticalNormalizedPosition { get; set; }
    }
}
