// Stand-in for the Unity engine (UnityEngine.Events, UnityEngine.UI): UnityEvent, UnityAction, Canvas and the UI components (Text, Image, Button, Toggle, ToggleGroup, Slider). Not the real engine.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>Listeners called in the order added; those added during Invoke wait for the next one.</summary>
    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }

        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray())
                call();
        }
    }

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            listeners.Add(call);
        }

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in listeners.ToArray())
                call(arg0);
        }
    }
}

namespace UnityEngine
{
    /// <summary>The root of a UI window; disabling it hides the window.</summary>
    public class Canvas : Behaviour
    {
        public int sortingOrder;
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        [SerializeField] float fill = 1;

        /// <summary>How much of a filled image shows, kept within [0, 1].</summary>
        public float fillAmount
        {
            get { return fill; }
            set { fill = Mathf.Clamp(value, 0, 1); }
        }
    }

    /// <summary>The host clicks a button by invoking onClick.</summary>
    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();

        public Image image => GetComponent<Image>();
    }

    /// <summary>
    /// An on/off switch. In a group, turning one on turns the group's other toggles off; all of them may
    /// be off. A toggle belongs to its group's list while it is active and enabled.
    /// </summary>
    public class Toggle : MonoBehaviour
    {
        [SerializeField] bool on;
        [SerializeField] ToggleGroup toggleGroup;

        public UnityEvent<bool> onValueChanged { get; } = new UnityEvent<bool>();

        public ToggleGroup group
        {
            get { return toggleGroup; }
            set
            {
                if (toggleGroup != null)
                    toggleGroup.toggles.Remove(this);
                toggleGroup = value;
                if (isActiveAndEnabled)
                    JoinGroup();
            }
        }

        /// <summary>A change turns the group's other toggles off (theirs fire first), then fires onValueChanged.</summary>
        public bool isOn
        {
            get { return on; }
            set
            {
                if (on == value)
                    return;
                on = value;
                if (on && toggleGroup != null && isActiveAndEnabled)
                    toggleGroup.TurnOffOthers(this);
                onValueChanged.Invoke(on);
            }
        }

        void JoinGroup()
        {
            if (toggleGroup == null)
                return;
            if (!toggleGroup.toggles.Contains(this))
                toggleGroup.toggles.Add(this);
            if (on)
                toggleGroup.TurnOffOthers(this);
        }

        void OnEnable()
        {
            JoinGroup();
        }

        void OnDisable()
        {
            if (toggleGroup != null)
                toggleGroup.toggles.Remove(this);
        }
    }

    public class ToggleGroup : MonoBehaviour
    {
        internal readonly List<Toggle> toggles = new List<Toggle>();

        public bool AnyTogglesOn()
        {
            return toggles.Exists(t => t.isOn);
        }

        internal void TurnOffOthers(Toggle keptOn)
        {
            foreach (Toggle t in toggles.ToArray())
            {
                if (t != keptOn)
                    t.isOn = false;
            }
        }
    }

    /// <summary>A value kept within [minValue, maxValue], rounded when wholeNumbers; onValueChanged fires on change.</summary>
    public class Slider : MonoBehaviour
    {
        [SerializeField] float min;
        [SerializeField] float max = 1;
        [SerializeField] bool whole;
        [SerializeField] float current;

        public UnityEvent<float> onValueChanged { get; } = new UnityEvent<float>();

        public float minValue
        {
            get { return min; }
            set
            {
                min = value;
                Set(current);
            }
        }

        public float maxValue
        {
            get { return max; }
            set
            {
                max = value;
                Set(current);
            }
        }

        public bool wholeNumbers
        {
            get { return whole; }
            set
            {
                whole = value;
                Set(current);
            }
        }

        public float value
        {
            get { return current; }
            set { Set(value); }
        }

        void Set(float input)
        {
            float v = Mathf.Clamp(input, min, max);
            if (whole)
                v = (float)System.Math.Round(v);
            if (v == current)
                return;
            current = v;
            onValueChanged.Invoke(v);
        }
    }
}
