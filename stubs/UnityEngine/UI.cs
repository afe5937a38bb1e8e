// Stand-in for the Unity engine (UnityEngine.UI, and Canvas from UnityEngine): UI widgets as data holders with their events. Not Unity's code; written from what src calls.
using UnityEngine.Events;

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        public Camera worldCamera;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
        public enum Type { Filled = 3 }
        public Sprite sprite;
        public Type type;
        float fill = 1f;
        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
    }

    /// <summary>Nothing presses it: the host clicks by onClick.Invoke() (Unity's press also needs interactable and an active object).</summary>
    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        ButtonClickedEvent click = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => click; set => click = value; }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        public float minValue;
        public float maxValue = 1f;
        public bool wholeNumbers;
        float current;
        SliderEvent changed = new SliderEvent();
        public SliderEvent onValueChanged { get => changed; set => changed = value; }

        /// <summary>Clamped to minValue..maxValue (rounded when wholeNumbers); onValueChanged runs when it changes.</summary>
        public float value
        {
            get => current;
            set
            {
                float v = Mathf.Clamp(value, Mathf.Min(minValue, maxValue), Mathf.Max(minValue, maxValue));
                if (wholeNumbers) v = Mathf.Round(v);
                if (v == current) return;
                current = v;
                onValueChanged.Invoke(v);
            }
        }
    }
}
