// Stand-in for UnityEngine UI: CanvasGroup, Font, TextAnchor, UnityEngine.UI graphics/buttons/scaler and UnityEngine.Events.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
    }

    public class Font : Object { }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        List<UnityAction> listeners = new();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() { foreach (UnityAction a in listeners.ToArray()) a(); }
        internal T CopyAs<T>() where T : UnityEvent, new() => new T { listeners = new(listeners) };
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class Button : Behaviour
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new();
        public bool interactable { get; set; } = true;
        /// <summary>
        /// On cloning, this stub gives the copy the listeners added with AddListener; Unity's
        /// Instantiate copies only the serialized listeners of an event, not ones added at run
        /// time.
        /// </summary>
        internal override void AfterClone() { base.AfterClone(); onClick = onClick?.CopyAs<ButtonClickedEvent>(); }
    }

    public class CanvasScaler : Behaviour
    {
        public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
        public float matchWidthOrHeight { get; set; }
    }
}
