// Stand-in for Unity's API (ui), written from this game's calls: state and real results, no rendering.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;

namespace UnityEngine.UI
{
    public partial struct ColorBlock : IEquatable<ColorBlock>
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public Color disabledColor { get; set; }
        public float colorMultiplier { get; set; }
        public float fadeDuration { get; set; }
        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = new Color(1, 1, 1, 1), highlightedColor = new Color(.9607843f, .9607843f, .9607843f, 1),
            pressedColor = new Color(.7843137f, .7843137f, .7843137f, 1), selectedColor = new Color(.9607843f, .9607843f, .9607843f, 1),
            disabledColor = new Color(.7843137f, .7843137f, .7843137f, .5019608f), colorMultiplier = 1, fadeDuration = .1f
        };
        public bool Equals(ColorBlock o) => normalColor == o.normalColor && highlightedColor == o.highlightedColor && pressedColor == o.pressedColor
            && selectedColor == o.selectedColor && disabledColor == o.disabledColor && colorMultiplier == o.colorMultiplier && fadeDuration == o.fadeDuration;
        public override bool Equals(object o) => o is ColorBlock b && Equals(b);
        public override int GetHashCode() => normalColor.GetHashCode();
    }

    public partial struct Navigation : IEquatable<Navigation>
    {
        [Flags] public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }
        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
        public bool Equals(Navigation o) => mode == o.mode && selectOnUp == o.selectOnUp && selectOnDown == o.selectOnDown && selectOnLeft == o.selectOnLeft && selectOnRight == o.selectOnRight;
        public override bool Equals(object o) => o is Navigation n && Equals(n);
        public override int GetHashCode() => (int)mode;
    }

    public partial class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        bool m_Interactable = true; ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        protected bool isPointerInside { get; set; }
        protected bool isPointerDown { get; set; }
        protected bool hasSelection { get; set; }

        public Navigation navigation { get; set; } = Navigation.defaultNavigation;
        public Transition transition { get; set; } = Transition.ColorTint;
        public ColorBlock colors { get => m_Colors; set { m_Colors = value; ApplyState(); } }
        public Graphic targetGraphic { get; set; }
        public bool interactable
        {
            get => m_Interactable;
            set
            {
                if (m_Interactable == value) return;
                m_Interactable = value;
                if (!value && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject) EventSystem.current.SetSelectedGameObject(null);
                ApplyState();
            }
        }

        // Interactable unless switched off here or by a CanvasGroup up the tree.
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            // The climb reads one CanvasGroup per object and never stops early. Unity reads every
            // group on each object, and it stops climbing past a group that has ignoreParentGroups
            // set.
            for (var t = transform; t != null; t = t.parent)
            {
                var g = t.GetComponent<CanvasGroup>();
                if (g != null && g.enabled && !g.interactable) return false;
            }
            return true;
        }

        void ApplyState()
        {
            // Only the ColorTint transition is applied here, and SpriteSwap and Animation change
            // nothing, while Unity swaps sprites or sets animator triggers. The tint is always
            // instant and ignores fadeDuration, which Unity uses as the cross-fade time.
            if (transition != Transition.ColorTint || targetGraphic == null) return;
            var c = !IsInteractable() ? m_Colors.disabledColor : isPointerDown ? m_Colors.pressedColor : hasSelection ? m_Colors.selectedColor : isPointerInside ? m_Colors.highlightedColor : m_Colors.normalColor;
            targetGraphic.CrossFadeColor(c * m_Colors.colorMultiplier, 0, true, true);
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable() && navigation.mode != Navigation.Mode.None && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            isPointerDown = true; ApplyState();
        }
        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            isPointerDown = false; ApplyState();
        }
        public virtual void OnPointerEnter(PointerEventData eventData) { isPointerInside = true; ApplyState(); }
        public virtual void OnPointerExit(PointerEventData eventData) { isPointerInside = false; ApplyState(); }
        public virtual void OnSelect(BaseEventData eventData) { hasSelection = true; ApplyState(); }
        public virtual void OnDeselect(BaseEventData eventData) { hasSelection = false; ApplyState(); }
        protected override void OnEnable() { base.OnEnable(); ApplyState(); }
        protected override void OnDisable() { isPointerDown = isPointerInside = hasSelection = false; base.OnDisable(); }
    }

    public partial class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public partial class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
        void Press() { if (IsActive() && IsInteractable()) onClick.Invoke(); }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) Press(); }
    }

    public partial class Slider : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        public partial class SliderEvent : UnityEvent<float> { }
        float m_Min, m_Max = 1, m_Value;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public Direction direction { get; set; }
        public RectTransform fillRect { get; set; }
        public RectTransform handleRect { get; set; }
        public float minValue { get => m_Min; set { m_Min = value; Set(m_Value, true); } }
        public float maxValue { get => m_Max; set { m_Max = value; Set(m_Value, true); } }
        public virtual float value { get => m_Value; set => Set(value, true); }
        public float normalizedValue
        {
            get => Mathf.Approximately(m_Min, m_Max) ? 0 : Mathf.InverseLerp(m_Min, m_Max, value);
            set => this.value = Mathf.Lerp(m_Min, m_Max, value);
        }
        public virtual void SetValueWithoutNotify(float input) => Set(input, false);
        void Set(float input, bool notify)
        {
            float v = Mathf.Clamp(input, Mathf.Min(m_Min, m_Max), Mathf.Max(m_Min, m_Max));
            if (m_Value == v) return;
            m_Value = v;
            int axis = direction == Direction.LeftToRight || direction == Direction.RightToLeft ? 0 : 1;
            bool reverse = direction == Direction.RightToLeft || direction == Direction.TopToBottom;
            float n = normalizedValue;
            if (fillRect != null) { var a = fillRect.anchorMin; var b = fillRect.anchorMax; if (reverse) a[axis] = 1 - n; else b[axis] = n; fillRect.anchorMin = a; fillRect.anchorMax = b; }
            if (handleRect != null) { var a = handleRect.anchorMin; var b = handleRect.anchorMax; a[axis] = b[axis] = reverse ? 1 - n : n; handleRect.anchorMin = a; handleRect.anchorMax = b; }
            if (notify) onValueChanged.Invoke(v);
        }
        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);
            if (eventData.button != PointerEventData.InputButton.Left || !IsInteractable()) return;
            var rt = transform as RectTransform;
            // A null camera maps the point correctly only for a screen-space overlay canvas, while
            // Unity passes eventData.pressEventCamera here. The value also jumps straight to the
            // pointer, without the offset Unity keeps when the press lands on the handle.
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, eventData.position, null, out var local))
            {
                int axis = direction == Direction.LeftToRight || direction == Direction.RightToLeft ? 0 : 1;
                var r = rt.rect; float n = Mathf.Clamp01((local[axis] - r.min[axis]) / r.size[axis]);
                normalizedValue = direction == Direction.RightToLeft || direction == Direction.TopToBottom ? 1 - n : n;
            }
        }
    }

    public partial class Scrollbar : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        public partial class ScrollEvent : UnityEvent<float> { }
        float m_Value, m_Size = .2f;
        public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();
        public RectTransform handleRect { get; set; }
        public Direction direction { get; set; }
        public float size { get => m_Size; set { m_Size = Mathf.Clamp01(value); Visual(); } }
        public virtual void SetValueWithoutNotify(float input) => Set(input, false);
        void Set(float input, bool notify)
        {
            float v = Mathf.Clamp01(input);
            if (m_Value == v) return;
            m_Value = v; Visual();
            if (notify) onValueChanged.Invoke(v);
        }
        void Visual()
        {
            if (handleRect == null) return;
            int axis = direction == Direction.LeftToRight || direction == Direction.RightToLeft ? 0 : 1;
            float lo = m_Value * (1 - m_Size);
            if (direction == Direction.RightToLeft || direction == Direction.TopToBottom) lo = 1 - m_Size - lo;
            var a = handleRect.anchorMin; var b = handleRect.anchorMax; a[axis] = lo; b[axis] = lo + m_Size;
            handleRect.anchorMin = a; handleRect.anchorMax = b;
        }
    }

    public partial class ScrollRect : UIBehaviour, IScrollHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public enum ScrollbarVisibility { Permanent, AutoHide, AutoHideAndExpandViewport }
        public partial class ScrollRectEvent : UnityEvent<Vector2> { }
        Scrollbar m_V; Vector2 m_PrevPos; Vector2 m_PrevContent, m_PrevView; bool m_HasPrev;

        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public float scrollSensitivity { get; set; } = 1;
        public Vector2 velocity { get; set; }
        public ScrollbarVisibility verticalScrollbarVisibility { get; set; }
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();
        public Scrollbar verticalScrollbar { get => m_V; set { if (m_V != null) m_V.onValueChanged.RemoveListener(SetV); m_V = value; if (m_V != null) m_V.onValueChanged.AddListener(SetV); } }
        void SetV(float v) => SetNormalized(v, 1);

        public RectTransform viewRect => viewport != null ? viewport : transform as RectTransform;
        public float verticalNormalizedPosition { get => GetNormalized(1); set => SetNormalized(value, 1); }
        public Vector2 normalizedPosition { get => new Vector2(GetNormalized(0), GetNormalized(1)); set { SetNormalized(value.x, 0); SetNormalized(value.y, 1); } }
        public void StopMovement() => velocity = Vector2.zero;

        // View and content bounds in the view's space; content smaller than the view is grown around its pivot (Unity's AdjustBounds).
        (Vector2 vmin, Vector2 vmax, Vector2 cmin, Vector2 cmax) Bounds()
        {
            var vr = viewRect; var r = vr.rect; Vector2 vmin = r.min, vmax = r.max;
            if (content == null) return (vmin, vmax, vmin, vmax);
            var corners = new Vector3[4]; content.GetWorldCorners(corners);
            Vector2 cmin = new Vector2(float.MaxValue, float.MaxValue), cmax = new Vector2(float.MinValue, float.MinValue);
            foreach (var c in corners) { Vector2 p = vr.InverseTransformPoint(c); cmin = Vector2.Min(cmin, p); cmax = Vector2.Max(cmax, p); }
            for (int i = 0; i < 2; i++)
            {
                float vs = vmax[i] - vmin[i], cs = cmax[i] - cmin[i], excess = vs - cs;
                if (excess <= 0) continue;
                float center = (cmin[i] + cmax[i]) / 2 - excess * (content.pivot[i] - .5f);
                cmin[i] = center - vs / 2; cmax[i] = center + vs / 2;
            }
            return (vmin, vmax, cmin, cmax);
        }
        float GetNormalized(int axis) => Normalized(Bounds(), axis);
        static float Normalized((Vector2 vmin, Vector2 vmax, Vector2 cmin, Vector2 cmax) b, int axis)
        {
            var (vmin, vmax, cmin, cmax) = b;
            float vs = vmax[axis] - vmin[axis], cs = cmax[axis] - cmin[axis];
            if (cs <= vs) return vmin[axis] > cmin[axis] + .001f ? 1 : 0;
            return (vmin[axis] - cmin[axis]) / (cs - vs);
        }
        void SetNormalized(float value, int axis)
        {
            if (content == null) return;
            var (vmin, vmax, cmin, cmax) = Bounds();
            float hidden = (cmax[axis] - cmin[axis]) - (vmax[axis] - vmin[axis]);
            float delta = vmin[axis] - value * hidden - cmin[axis];
            if (Mathf.Abs(delta) <= .01f) return;
            Move(axis == 0 ? new Vector2(delta, 0) : new Vector2(0, delta));
            var v = velocity; v[axis] = 0; velocity = v;
        }
        // Moves the content by a view-space offset.
        void Move(Vector2 viewDelta)
        {
            Vector3 d = content.parent != null ? content.parent.InverseTransformVector(viewRect.TransformVector(viewDelta)) : (Vector3)viewDelta;
            content.anchoredPosition += new Vector2(d.x, d.y);
        }
        Vector2 Offset(Vector2 delta, (Vector2 vmin, Vector2 vmax, Vector2 cmin, Vector2 cmax) b)
        {
            var offset = Vector2.zero;
            if (movementType == MovementType.Unrestricted) return offset;
            var (vmin, vmax, cmin, cmax) = b;
            if (horizontal)
            {
                float maxOff = vmax.x - (cmax.x + delta.x), minOff = vmin.x - (cmin.x + delta.x);
                if (minOff < -.001f) offset.x = minOff; else if (maxOff > .001f) offset.x = maxOff;
            }
            if (vertical)
            {
                float maxOff = vmax.y - (cmax.y + delta.y), minOff = vmin.y - (cmin.y + delta.y);
                if (maxOff > .001f) offset.y = maxOff; else if (minOff < -.001f) offset.y = minOff;
            }
            return offset;
        }

        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive() || content == null) return;
            var delta = data.scrollDelta; delta.y *= -1;
            if (vertical && !horizontal) { if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) delta.y = delta.x; delta.x = 0; }
            if (horizontal && !vertical) { if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x)) delta.x = delta.y; delta.y = 0; }
            delta *= scrollSensitivity;
            // The overrun is corrected at once for Elastic as well as Clamped, while Unity adds
            // this offset on scroll only in Clamped mode.
            if (movementType != MovementType.Unrestricted) delta += Offset(delta, Bounds());
            if (!horizontal) delta.x = 0;
            if (!vertical) delta.y = 0;
            if (delta != Vector2.zero) Move(delta);
        }

        protected virtual void LateUpdate()
        {
            if (content == null) return;
            // the bounds are measured once, and again only after a move
            var b = Bounds();
            if (movementType != MovementType.Unrestricted)
            {
                // Content that is out of bounds snaps back within one frame, even in Elastic mode,
                // and velocity is never used for inertia. Unity eases Elastic content back by its
                // elasticity setting and lets content keep drifting with inertia.
                var off = Offset(Vector2.zero, b);
                if (!horizontal) off.x = 0;
                if (!vertical) off.y = 0;
                if (off != Vector2.zero) { Move(off); b = Bounds(); }
            }
            var pos = content.anchoredPosition; var cs = b.cmax - b.cmin; var vs = b.vmax - b.vmin;
            if (m_HasPrev && pos == m_PrevPos && cs == m_PrevContent && vs == m_PrevView) return;
            m_HasPrev = true; m_PrevPos = pos; m_PrevContent = cs; m_PrevView = vs;
            Bar(m_V, verticalScrollbarVisibility, vs.y, content.rect.height, Normalized(b, 1));
            onValueChanged.Invoke(new Vector2(Normalized(b, 0), Normalized(b, 1)));
        }
        void Bar(Scrollbar bar, ScrollbarVisibility visibility, float viewSize, float contentSize, float normalized)
        {
            if (bar == null) return;
            bar.size = contentSize > 0 ? Mathf.Clamp01(viewSize / contentSize) : 1;
            bar.SetValueWithoutNotify(normalized);
            // AutoHideAndExpandViewport only hides the bar here, while Unity also widens the
            // viewport into the space the bar leaves.
            if (visibility != ScrollbarVisibility.Permanent)
            {
                bool show = contentSize > viewSize + .01f;
                if (bar.gameObject.activeSelf != show) bar.gameObject.SetActive(show);
            }
        }
    }

    public partial class InputField : Selectable, IPointerClickHandler
    {
        public partial class SubmitEvent : UnityEvent<string> { }
        public partial class OnChangeEvent : UnityEvent<string> { }
        string m_Text = "";
        public Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public int characterLimit { get; set; }
        public bool isFocused { get; private set; }
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public string text { get => m_Text; set => Set(value, true); }
        void Set(string value, bool notify)
        {
            value ??= "";
            if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
            if (m_Text == value) return;
            m_Text = value;
            if (textComponent != null) textComponent.text = value;
            if (placeholder != null) placeholder.enabled = value.Length == 0;
            if (notify) onValueChanged.Invoke(value);
        }
        /// <summary>
        /// Focus is granted at once and needs no text component or font. Unity refuses activation
        /// without them and defers it to its next update.
        /// </summary>
        public void ActivateInputField() { if (IsActive() && IsInteractable()) isFocused = true; }
        public void DeactivateInputField() { if (!isFocused) return; isFocused = false; onEndEdit.Invoke(m_Text); }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) ActivateInputField(); }
        public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); ActivateInputField(); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); base.OnDeselect(eventData); }
        internal void Append(string s) { ActivateInputField(); text = m_Text + s; }
    }
}
