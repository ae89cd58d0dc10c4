// Stand-in for the Unity engine's UI controls: plain state and click events, no drawing.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class UnityEvent
    {
        private readonly List<Action> listeners = new List<Action>();

        public void AddListener(Action listener)
        {
            listeners.Add(listener);
        }

        public void Invoke()
        {
            foreach (var listener in listeners.ToArray()) listener();
        }
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class Text : MonoBehaviour
    {
        public string text = string.Empty;
        public Color color = Color.black;
    }

    public class InputField : Selectable
    {
        public string text = string.Empty;
        /// <summary>Raised by the host when the user ends editing the field.</summary>
        public UnityEvent onEndEdit = new UnityEvent();
    }

    public class Toggle : Selectable
    {
        public bool isOn;
    }

    public class Slider : Selectable
    {
        public float minValue, maxValue = 1;
        public float value;
        /// <summary>Raised by the host when the user moves the slider.</summary>
        public UnityEvent onValueChanged = new UnityEvent();
    }

    public class Button : Selectable
    {
        public UnityEvent onClick = new UnityEvent();
    }

    public class Scrollbar : Selectable
    {
    }

    public class ScrollRect : MonoBehaviour
    {
        public float verticalNormalizedPosition;
    }

    public class Canvas : Behaviour
    {
        public static void ForceUpdateCanvases()
        {
        }
    }
}

namespace UnityEngine.Advertisements
{
    /// <summary>Stand-in for the ad service: ads are never supported here.</summary>
    public static class Advertisement
    {
        public static bool isSupported
        {
            get { return false; }
        }

        public static bool isInitialized
        {
            get { return false; }
        }

        public static void Initialize(string gameId, bool testMode)
        {
        }

        public static bool IsReady()
        {
            return false;
        }

        public static void Show()
        {
        }
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>Stand-in for the engine's scene management; the scripts load levels through Application.</summary>
    public static class SceneManager
    {
    }
}
