// Stand-in for Unity's UnityEngine.UI, for running the game's scripts without the engine.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    // Nothing is drawn: a graphic only remembers its colour, material and raycast flag.
    public abstract class Graphic : UIBehaviour
    {
        private Color m_Color = new Color(1f, 1f, 1f, 1f);
        private Material m_Material;
        private bool m_RaycastTarget = true;

        public Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public Material material
        {
            get { return m_Material; }
            set { m_Material = value; }
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        public bool raycastTarget
        {
            get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        private Sprite m_Sprite;
        private bool m_PreserveAspect;
        private float m_FillAmount = 1f;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        public bool preserveAspect
        {
            get { return m_PreserveAspect; }
            set { m_PreserveAspect = value; }
        }

        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = value < 0f ? 0f : (value > 1f ? 1f : value); }
        }
    }

    public class RawImage : MaskableGraphic
    {
        private Texture m_Texture;

        public Texture texture
        {
            get { return m_Texture; }
            set { m_Texture = value; }
        }
    }

    public class Selectable : UIBehaviour
    {
        public enum Transition
        {
            /// <summary>
            /// Only None exists here and it is the default, where Unity's selectables start with
            /// ColorTint.
            /// </summary>
            None = 0
        }

        private bool m_Interactable = true;
        private Transition m_Transition;

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public Transition transition
        {
            get { return m_Transition; }
            set { m_Transition = value; }
        }

        // The Image on the same object.
        public Image image
        {
            // Unity returns its target graphic as an Image and lets it be set; here it is always
            // the Image component on the same object.
            get { return GetComponent<Image>(); }
        }

        // Whether a pointer could use it now: active, enabled and interactable.
        internal bool IsUsableInternal()
        {
            return isActiveAndEnabled && m_Interactable;
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return m_OnClick; }
            set { m_OnClick = value; }
        }

        // A click as a pointer makes it: only when active, enabled and interactable. Returns whether it fired.
        internal bool ClickInternal()
        {
            if (!IsUsableInternal())
            {
                return false;
            }
            if (m_OnClick != null)
            {
                m_OnClick.Invoke();
            }
            return true;
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        private float m_MinValue;
        private float m_MaxValue = 1f;
        private bool m_WholeNumbers;
        private float m_Value;
        private SliderEvent m_OnValueChanged = new SliderEvent();

        public SliderEvent onValueChanged
        {
            get { return m_OnValueChanged; }
        }

        public float minValue
        {
            get { return m_MinValue; }
            set
            {
                if (m_MinValue != value)
                {
                    m_MinValue = value;
                    Set(m_Value, true);
                }
            }
        }

        public float maxValue
        {
            get { return m_MaxValue; }
            set
            {
                if (m_MaxValue != value)
                {
                    m_MaxValue = value;
                    Set(m_Value, true);
                }
            }
        }

        public bool wholeNumbers
        {
            get { return m_WholeNumbers; }
            set
            {
                if (m_WholeNumbers != value)
                {
                    m_WholeNumbers = value;
                    Set(m_Value, true);
                }
            }
        }

        public float value
        {
            get { return ClampValue(m_Value); }
            set { Set(value, true); }
        }

        public void SetValueWithoutNotify(float input)
        {
            Set(input, false);
        }

        private float ClampValue(float input)
        {
            float result = input;
            if (result < m_MinValue)
            {
                result = m_MinValue;
            }
            else if (result > m_MaxValue)
            {
                result = m_MaxValue;
            }
            if (m_WholeNumbers)
            {
                result = (float)Math.Round(result);
            }
            return result;
        }

        private void Set(float input, bool sendCallback)
        {
            float newValue = ClampValue(input);
            if (m_Value == newValue)
            {
                return;
            }
            m_Value = newValue;
            if (sendCallback && m_OnValueChanged != null)
            {
                m_OnValueChanged.Invoke(newValue);
            }
        }
    }

    public class ScrollRect : UIBehaviour
    {
        private RectTransform m_Content;
        private float m_VerticalNormalizedPosition;

        public RectTransform content
        {
            get { return m_Content; }
            // Settable only from inside this assembly here, while any script can set Unity's.
            internal set { m_Content = value; }
        }

        public float verticalNormalizedPosition
        {
            // Only stored here; Unity computes it from the content and viewport bounds, and
            // setting it moves the content.
            get { return m_VerticalNormalizedPosition; }
            set { m_VerticalNormalizedPosition = value; }
        }

        // Nothing scrolls by itself here, so there is no movement to stop.
        public void StopMovement()
        {
        }
    }

    public class CanvasScaler : UIBehaviour
    {
    }

    public class GraphicRaycaster : BaseRaycaster
    {
    }

    public static class LayoutRebuilder
    {
        // Nothing is laid out here.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }
}
