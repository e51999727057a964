// Stand-in for Unity's UI (UnityEngine.UI and UnityEngine.Events) and TextMesh Pro (TMPro), which
// run only inside Unity: what a control holds, and a user's click, with no drawing. Only the
// members that the scripts call, and the click and selection that the example delivers.
using System;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        event UnityAction listeners;

        public void AddListener(UnityAction call) => listeners += call;
        public void RemoveListener(UnityAction call) => listeners -= call;
        public void Invoke() => listeners?.Invoke();
    }
}

namespace UnityEngine.UI
{
    // Of a graphic's colour the stand-in keeps the alpha.
    public class Graphic : Component
    {
        public float alpha { get; set; } = 1;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
        public float fillAmount { get; set; } = 1;

        // A blank placeholder sprite has no pixels, so there is no size to take.
        public void SetNativeSize() { }
    }

    public class Selectable : Component
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        public UnityEvent onClick { get; private set; } = new();

        // A user's click, which reaches the button only while it is active in the hierarchy and interactable.
        public bool Click()
        {
            if (!gameObject.activeInHierarchy || !interactable)
                return false;
            onClick.Invoke();
            return true;
        }

        internal override Component Clone()
        {
            var copy = (Button)base.Clone();
            copy.onClick = new();
            return copy;
        }
    }

    public class Slider : Selectable
    {
        float _value;
        internal event Action<float> changed;

        // Kept between 0 and 1; a change goes to the listeners.
        public float value
        {
            get => _value;
            set
            {
                value = Math.Clamp(value, 0, 1);
                if (value == _value)
                    return;
                _value = value;
                changed?.Invoke(value);
            }
        }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : Graphic
    {
        public string text { get; set; } = "";
    }

    public class TMP_Dropdown : Selectable
    {
        // The chosen option; -1 while a placeholder shows and nothing is chosen.
        public int value { get; set; }
    }
}
