// Stand-in for Unity's TextMesh Pro (namespace TMPro), for running the game's scripts without the engine.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    // Nothing is drawn: a text only remembers its string.
    public abstract class TMP_Text : MaskableGraphic
    {
        private string m_text = "";

        public string text
        {
            get { return m_text; }
            set { m_text = value; }
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : Selectable
    {
        private string m_Text = "";

        public string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }
    }

    public class TMP_Dropdown : Selectable
    {
        public class DropdownEvent : UnityEvent<int>
        {
        }

        public class OptionData
        {
            public OptionData()
            {
            }

            public OptionData(string text)
            {
                this.text = text;
            }

            public string text { get; set; }
        }

        private List<OptionData> m_Options = new List<OptionData>();
        private int m_Value;
        private DropdownEvent m_OnValueChanged = new DropdownEvent();

        // Shown while nothing is chosen; with one, the value may be -1 (no selection).
        internal Graphic m_Placeholder;

        public List<OptionData> options
        {
            get { return m_Options; }
            set
            {
                m_Options = value ?? new List<OptionData>();
            }
        }

        public DropdownEvent onValueChanged
        {
            get { return m_OnValueChanged; }
        }

        // Setting it raises onValueChanged when it changes; it is kept within the options, and
        // ignored while there are none.
        public int value
        {
            get { return m_Value; }
            set { Set(value, true); }
        }

        public void SetValueWithoutNotify(int input)
        {
            Set(input, false);
        }

        public void AddOptions(List<string> options)
        {
            foreach (string option in options)
            {
                m_Options.Add(new OptionData(option));
            }
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
        }

        private void Set(int input, bool sendCallback)
        {
            if (m_Options.Count == 0)
            {
                return;
            }
            int lowest = m_Placeholder != null ? -1 : 0;
            int newValue = input < lowest ? lowest : (input > m_Options.Count - 1 ? m_Options.Count - 1 : input);
            if (newValue == m_Value)
            {
                return;
            }
            m_Value = newValue;
            if (sendCallback && m_OnValueChanged != null)
            {
                m_OnValueChanged.Invoke(m_Value);
            }
        }
    }
}
