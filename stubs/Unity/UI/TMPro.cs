// Stand-in for Unity's API (ui), written from this game's calls: state and real results, no rendering.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264, TopFlush = 272, TopGeoAligned = 288,
        Left = 513, Center = 514, Right = 516, Justified = 520, Flush = 528, CenterGeoAligned = 544,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, BottomJustified = 1032, BottomFlush = 1040, BottomGeoAligned = 1056,
        BaselineLeft = 2049, Baseline = 2050, BaselineRight = 2052, BaselineJustified = 2056, BaselineFlush = 2064, BaselineGeoAligned = 2080,
        MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100, MidlineJustified = 4104, MidlineFlush = 4112, MidlineGeoAligned = 4128,
        CaplineLeft = 8193, Capline = 8194, CaplineRight = 8196, CaplineJustified = 8200, CaplineFlush = 8208, CaplineGeoAligned = 8224,
        Converted = 65535
    }
    [Flags] public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64, Superscript = 128, Subscript = 256, Highlight = 512 }
    public enum TextOverflowModes { Overflow = 0, Ellipsis = 1, Masking = 2, Truncate = 3, ScrollRect = 4, Page = 5, Linked = 6 }
    public enum TextWrappingModes { NoWrap = 0, Normal = 1, PreserveWhitespace = 2, PreserveWhitespaceNoWrap = 3 }

    public static partial class ShaderUtilities
    {
        public static int ID_MainTex = Shader.PropertyToID("_MainTex");
        public static int ID_FaceColor = Shader.PropertyToID("_FaceColor");
        public static int ID_OutlineColor = Shader.PropertyToID("_OutlineColor");
        public static int ID_OutlineWidth = Shader.PropertyToID("_OutlineWidth");
        public static int ID_FaceDilate = Shader.PropertyToID("_FaceDilate");
        public static int ID_UnderlayColor = Shader.PropertyToID("_UnderlayColor");
        public static string ShaderTag_ZTestMode = "unity_GUIZTestMode";
    }

    public partial class TMP_Asset : UnityEngine.Object
    {
        Material m_Material; bool m_Made;
        public Material material
        {
            get
            {
                // A material is built on the first read only, from the distance-field shader, and
                // if that throws the property stays null for good. A real font asset's material is
                // a stored reference that is not built on demand.
                if (m_Material == null && !m_Made)
                {
                    m_Made = true;
                    try { m_Material = new Material(Shader.Find("TextMeshPro/Distance Field")) { name = name + " Material" }; } catch (Exception) { }
                }
                return m_Material;
            }
            set => m_Material = value;
        }
    }
    public partial class TMP_FontAsset : TMP_Asset { }

    public partial struct TMP_CharacterInfo
    {
        public char character;
        public int index;
        public int lineNumber;
        public bool isVisible;
        public float pointSize;
        public Vector3 bottomLeft, topLeft, topRight, bottomRight;
        public float ascender, descender, baseLine, xAdvance;
    }
    public partial struct TMP_LineInfo
    {
        public int characterCount, firstCharacterIndex, lastCharacterIndex, visibleCharacterCount;
        public float ascender, descender, baseline, width, lineHeight;
    }
    public partial class TMP_TextInfo
    {
        public TMP_Text textComponent;
        public int characterCount;
        public int lineCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        public TMP_LineInfo[] lineInfo = new TMP_LineInfo[0];
        public TMP_TextInfo() { }
        public TMP_TextInfo(TMP_Text textComponent) { this.textComponent = textComponent; }
    }

    // The simple deterministic metric: full-width characters (U+3000 and up) 1 em, others 0.5 em, line height 1.2 em.
    internal static class TextMetrics
    {
        internal sealed class Result
        {
            public float width, height; public int lines;
            public float[] x, w; public int[] line; public float[] lineWidth;
        }
        internal static float Advance(char c, float em)
        {
            if (c == '\n' || c == '\r' || char.IsLowSurrogate(c) || c == '\u200B') return 0;
            if (c == '\t') return 2 * em;
            return c >= '\u3000' ? em : em * .5f;
        }
        static bool Full(char c) => c >= '\u3000';
        internal static Result Measure(string s, float em, float charSpacing, float lineSpacing, float wrapWidth)
        {
            s ??= "";
            int n = s.Length; var r = new Result { x = new float[n], w = new float[n], line = new int[n] };
            float extra = em * charSpacing * .01f;
            for (int i = 0; i < n; i++) { float a = Advance(s[i], em); r.w[i] = a + (a > 0 ? extra : 0); }
            bool wrap = !float.IsInfinity(wrapWidth) && !float.IsNaN(wrapWidth);
            float limit = wrapWidth + .001f;
            int ln = 0; float cx = 0;
            for (int i = 0; i < n;)
            {
                char c = s[i];
                if (c == '\n') { r.x[i] = cx; r.line[i] = ln; ln++; cx = 0; i++; continue; }
                int j = i + 1;
                if (c != ' ' && !Full(c)) while (j < n && s[j] != ' ' && s[j] != '\n' && !Full(s[j])) j++;
                float tw = 0; for (int k = i; k < j; k++) tw += r.w[k];
                if (wrap && c != ' ' && cx > 0 && cx + tw > limit) { ln++; cx = 0; }
                for (int k = i; k < j; k++)
                {
                    if (wrap && cx > 0 && cx + r.w[k] > limit && c != ' ') { ln++; cx = 0; }
                    r.x[k] = cx; r.line[k] = ln; cx += r.w[k];
                }
                i = j;
            }
            r.lines = n == 0 ? 0 : ln + 1;
            r.lineWidth = new float[r.lines];
            for (int i = 0; i < n; i++) if (s[i] != ' ' && s[i] != '\n') r.lineWidth[r.line[i]] = Mathf.Max(r.lineWidth[r.line[i]], r.x[i] + r.w[i]);
            foreach (var lw in r.lineWidth) r.width = Mathf.Max(r.width, lw);
            r.height = r.lines == 0 ? 0 : 1.2f * em + (r.lines - 1) * LineAdvance(em, lineSpacing);
            return r;
        }
        internal static float LineAdvance(float em, float lineSpacing) => Mathf.Max(0, em * (1.2f + lineSpacing * .01f));

        // Rich-text tags out; map[i] = index of visible character i in the source.
        internal static string Strip(string src, out int[] map)
        {
            src ??= "";
            var sb = new StringBuilder(src.Length); var m = new List<int>(src.Length);
            for (int i = 0; i < src.Length; i++)
            {
                char c = src[i];
                if (c == '<')
                {
                    int close = src.IndexOf('>', i + 1);
                    if (close > i + 1 && IsTag(src.Substring(i + 1, close - i - 1), out bool br))
                    {
                        if (br) { sb.Append('\n'); m.Add(i); }
                        i = close; continue;
                    }
                }
                sb.Append(c); m.Add(i);
            }
            map = m.ToArray();
            return sb.ToString();
        }
        static bool IsTag(string t, out bool br)
        {
            br = false;
            if (t.Length == 0 || t.IndexOf('<') >= 0) return false;
            string name = t.TrimStart('/', '#');
            if (t[0] == '#') return true;
            int end = 0; while (end < name.Length && (char.IsLetter(name[end]) || name[end] == '-')) end++;
            if (end == 0) return false;
            string tag = name.Substring(0, end).ToLowerInvariant();
            br = tag == "br" && t[0] != '/';
            // noparse is stripped like any other tag, and the text after it is still parsed, while
            // TextMesh Pro shows tags inside a noparse block as literal text. A sprite tag is
            // dropped entirely here, so it adds no character, while TextMesh Pro puts a sprite
            // glyph in its place.
            switch (tag)
            {
                case "b": case "i": case "u": case "s": case "color": case "size": case "font": case "material": case "sprite": case "br":
                case "align": case "alpha": case "cspace": case "indent": case "line-height": case "line-indent": case "link": case "lowercase":
                case "uppercase": case "smallcaps": case "margin": case "mark": case "mspace": case "nobr": case "noparse": case "page": case "pos":
                case "space": case "style": case "sub": case "sup": case "voffset": case "width": case "rotate": case "allcaps": case "strikethrough":
                case "underline": case "gradient": case "font-weight":
                    return true;
            }
            return false;
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract partial class TMP_Text : MaskableGraphic
    {
        string m_Text = ""; TMP_FontAsset m_Font; Material m_SharedMaterial;
        float m_FontSize = 36, m_Min = 18, m_Max = 72; bool m_Auto;
        TMP_TextInfo m_Info; string m_InfoKey; string m_FitKey; float m_Fit;

        public event Action<TMP_TextInfo> OnPreRenderText;

        public virtual string text { get => m_Text; set { value ??= ""; if (m_Text == value) return; m_Text = value; havePropertiesChanged = true; SetVerticesDirty(); } }
        public TMP_FontAsset font { get => m_Font; set { if (m_Font == value) return; m_Font = value; m_SharedMaterial = null; havePropertiesChanged = true; SetVerticesDirty(); } }
        public virtual Material fontSharedMaterial { get => m_SharedMaterial != null ? m_SharedMaterial : m_Font != null ? m_Font.material : null; set { m_SharedMaterial = value; SetMaterialDirty(); } }
        public float fontSize { get => m_Auto ? Fitted() : m_FontSize; set { m_FontSize = value; SetVerticesDirty(); } }
        public float fontSizeMin { get => m_Min; set { m_Min = value; SetVerticesDirty(); } }
        public float fontSizeMax { get => m_Max; set { m_Max = value; SetVerticesDirty(); } }
        public bool enableAutoSizing { get => m_Auto; set { m_Auto = value; SetVerticesDirty(); } }
        TextAlignmentOptions m_alignment = TextAlignmentOptions.TopLeft;
        public TextAlignmentOptions alignment { get => m_alignment; set { m_alignment = value; SetVerticesDirty(); } }
        /// <summary>
        /// fontStyle, overflowMode, extraPadding and maxVisibleCharacters are only stored. Bold or
        /// case styles, ellipsis or truncation and hidden characters leave the measure and textInfo
        /// unchanged here, unlike TextMesh Pro.
        /// </summary>
        public FontStyles fontStyle { get; set; }
        TextWrappingModes m_textWrappingMode = TextWrappingModes.Normal;
        public TextWrappingModes textWrappingMode { get => m_textWrappingMode; set { m_textWrappingMode = value; SetVerticesDirty(); } }
        public TextOverflowModes overflowMode { get; set; }
        bool m_richText = true;
        public bool richText { get => m_richText; set { m_richText = value; SetVerticesDirty(); } }
        float m_lineSpacing;
        public float lineSpacing { get => m_lineSpacing; set { m_lineSpacing = value; SetVerticesDirty(); } }
        float m_characterSpacing;
        public float characterSpacing { get => m_characterSpacing; set { m_characterSpacing = value; SetVerticesDirty(); } }
        public bool extraPadding { get; set; }
        public int maxVisibleCharacters { get; set; } = 99999;
        public bool havePropertiesChanged { get; set; }
        public bool isTextOverflowing { get { var r = rectTransform.rect; var m = Measure(fontSize, Wrap ? r.width : float.PositiveInfinity); return m.height > r.height + .01f || (!Wrap && m.width > r.width + .01f); } }

        bool Wrap => textWrappingMode == TextWrappingModes.Normal || textWrappingMode == TextWrappingModes.PreserveWhitespace;
        internal string Visible => richText ? TextMetrics.Strip(m_Text, out _) : m_Text;
        // The last two measures are kept (layout asks width unwrapped, then height wrapped, every frame).
        (string text, float size, float width, float cs, float ls, bool rich, TextMetrics.Result r) m_M0, m_M1;
        TextMetrics.Result Measure(float size, float width)
        {
            if (Hit(m_M0, size, width)) return m_M0.r;
            if (Hit(m_M1, size, width)) { (m_M0, m_M1) = (m_M1, m_M0); return m_M0.r; }
            var r = TextMetrics.Measure(Visible, size, characterSpacing, lineSpacing, width);
            m_M1 = m_M0; m_M0 = (m_Text, size, width, characterSpacing, lineSpacing, richText, r);
            return r;
        }
        bool Hit((string text, float size, float width, float cs, float ls, bool rich, TextMetrics.Result r) m, float size, float width)
            => m.r != null && (object)m.text == (object)m_Text && m.size == size && (m.width == width || (float.IsInfinity(m.width) && float.IsInfinity(width))) && m.cs == characterSpacing && m.ls == lineSpacing && m.rich == richText;
        float LayoutSize => m_Auto ? m_Max : m_FontSize;

        public float preferredWidth => Measure(LayoutSize, float.PositiveInfinity).width;
        public float preferredHeight => Measure(LayoutSize, Wrap ? rectTransform.rect.width : float.PositiveInfinity).height;
        public Vector2 GetPreferredValues() => GetPreferredValues(m_Text, float.PositiveInfinity, float.PositiveInfinity);
        public Vector2 GetPreferredValues(float width, float height) => GetPreferredValues(m_Text, width, height);
        public Vector2 GetPreferredValues(string text) => GetPreferredValues(text, float.PositiveInfinity, float.PositiveInfinity);
        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            var s = richText ? TextMetrics.Strip(text, out _) : text ?? "";
            var m = TextMetrics.Measure(s, LayoutSize, characterSpacing, lineSpacing, Wrap ? width : float.PositiveInfinity);
            return new Vector2(m.width, m.height);
        }

        // Auto sizing: the largest size between min and max whose layout fits the rect.
        float Fitted()
        {
            var r = rectTransform.rect;
            string key = m_Text + "\u0001" + r.width + "," + r.height + "," + m_Min + "," + m_Max + "," + lineSpacing + "," + characterSpacing + "," + textWrappingMode + "," + richText;
            if (key == m_FitKey) return m_Fit;
            bool Fits(float s) { var m = Measure(s, Wrap ? r.width : float.PositiveInfinity); return m.height <= r.height + .01f && m.width <= r.width + .01f; }
            float lo = Mathf.Min(m_Min, m_Max), hi = m_Max, fit;
            if (Fits(hi)) fit = hi;
            else if (!Fits(lo)) fit = lo;
            else { for (int i = 0; i < 14; i++) { float mid = (lo + hi) / 2; if (Fits(mid)) lo = mid; else hi = mid; } fit = Mathf.Floor(lo * 100) / 100; }
            m_FitKey = key; m_Fit = fit;
            return fit;
        }

        /// <summary>
        /// Each read of textInfo rebuilds it when the text, rect or layout settings have changed.
        /// TextMesh Pro returns the data from its last mesh generation until that runs again or
        /// ForceMeshUpdate is called.
        /// </summary>
        public TMP_TextInfo textInfo { get { Build(); return m_Info; } }
        /// <summary>
        /// ignoreActiveState is ignored, so the build also runs on inactive objects, while TextMesh
        /// Pro skips inactive text unless the flag is set.
        /// </summary>
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            if (forceTextReparsing) m_InfoKey = null;
            Build();
            havePropertiesChanged = false;
            OnPreRenderText?.Invoke(m_Info);
        }
        /// <summary>
        /// This does nothing here, while TextMesh Pro recomputes the mesh padding from the
        /// material.
        /// </summary>
        public void UpdateMeshPadding() { }
        internal override void Rebuild() { ForceMeshUpdate(); base.Rebuild(); }
        protected override void OnPopulateMesh(VertexHelper vh) { vh.Clear(); }

        // textInfo by the simple metric, laid out in the rect by the alignment.
        void Build()
        {
            var r = rectTransform.rect; float size = fontSize;
            string key = m_Text + "\u0001" + r.x + "," + r.y + "," + r.width + "," + r.height + "," + size + "," + alignment + "," + textWrappingMode + "," + richText + "," + lineSpacing + "," + characterSpacing;
            if (m_Info != null && key == m_InfoKey) return;
            m_InfoKey = key;
            int[] map; string s;
            if (richText) s = TextMetrics.Strip(m_Text, out map);
            else { s = m_Text; map = new int[s.Length]; for (int i = 0; i < map.Length; i++) map[i] = i; }
            var m = TextMetrics.Measure(s, size, characterSpacing, lineSpacing, Wrap ? r.width : float.PositiveInfinity);
            var info = m_Info ?? new TMP_TextInfo(this);
            info.characterCount = s.Length; info.lineCount = m.lines;
            info.characterInfo = new TMP_CharacterInfo[s.Length]; info.lineInfo = new TMP_LineInfo[Math.Max(1, m.lines)];
            // Horizontally only the Left, Center and Right bits are honoured, so Justified, Flush
            // and GeoAligned lay out left-aligned. Vertically Baseline sits like Bottom, and
            // Midline and Capline sit like the middle. TextMesh Pro instead spreads the lines,
            // centres by geometry or aligns to those font lines.
            int v = (int)alignment & 0xFF00, h = (int)alignment & 0xFF;
            float step = TextMetrics.LineAdvance(size, lineSpacing);
            float top = v == 256 ? r.yMax : v == 1024 || v == 2048 ? r.yMin + m.height : r.center.y + m.height / 2;
            for (int l = 0; l < m.lines; l++)
            {
                float lt = top - l * step;
                info.lineInfo[l] = new TMP_LineInfo { ascender = lt, descender = lt - 1.2f * size, baseline = lt - .95f * size, width = r.width, lineHeight = step, firstCharacterIndex = -1, lastCharacterIndex = -1 };
            }
            for (int i = 0; i < s.Length; i++)
            {
                int l = m.line[i]; var li = info.lineInfo[l];
                float lw = m.lineWidth[l];
                float x0 = h == 4 ? r.xMax - lw : h == 2 ? r.center.x - lw / 2 : r.xMin;
                float x = x0 + m.x[i];
                char c = s[i];
                info.characterInfo[i] = new TMP_CharacterInfo
                {
                    character = c, index = map[i], lineNumber = l, isVisible = !char.IsWhiteSpace(c) && !char.IsControl(c) && m.w[i] > 0, pointSize = size,
                    bottomLeft = new Vector3(x, li.descender), topLeft = new Vector3(x, li.ascender), topRight = new Vector3(x + m.w[i], li.ascender),
                    bottomRight = new Vector3(x + m.w[i], li.descender), ascender = li.ascender, descender = li.descender, baseLine = li.baseline, xAdvance = x + m.w[i]
                };
                if (li.firstCharacterIndex < 0) li.firstCharacterIndex = i;
                li.lastCharacterIndex = i; li.characterCount++;
                if (info.characterInfo[i].isVisible) li.visibleCharacterCount++;
                info.lineInfo[l] = li;
            }
            m_Info = info;
        }
    }

    public partial class TextMeshProUGUI : TMP_Text
    {
        protected override void Awake()
        {
            base.Awake();
            var rt = rectTransform;
            if (rt != null && rt.sizeDelta == new Vector2(100, 100)) rt.sizeDelta = new Vector2(200, 50);
        }
    }

    [RequireComponent(typeof(MeshRenderer))]
    public partial class TextMeshPro : TMP_Text
    {
        protected override void Awake()
        {
            base.Awake();
            var rt = rectTransform;
            if (rt != null && rt.sizeDelta == new Vector2(100, 100)) rt.sizeDelta = new Vector2(20, 5);
            if (GetComponent<MeshRenderer>() == null) gameObject.AddComponent<MeshRenderer>();
        }
    }

    public partial class TMP_InputField : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        public partial class SubmitEvent : UnityEvent<string> { }
        public partial class OnChangeEvent : UnityEvent<string> { }

        string m_Text = ""; TMP_Text m_TextComponent; Graphic m_Placeholder; TMP_FontAsset m_Font; bool m_SelectAll;

        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public RectTransform textViewport { get; set; }
        public TMP_Text textComponent { get => m_TextComponent; set { m_TextComponent = value; Refresh(); } }
        public Graphic placeholder { get => m_Placeholder; set { m_Placeholder = value; Refresh(); } }
        public TMP_FontAsset fontAsset
        {
            get => m_Font;
            set { m_Font = value; if (m_TextComponent != null) m_TextComponent.font = value; if (m_Placeholder is TMP_Text p) p.font = value; }
        }
        public ContentType contentType { get; set; }
        public LineType lineType { get; set; }
        public int characterLimit { get; set; }
        public bool richText { get; set; } = true;
        public bool isFocused { get; private set; }
        public bool multiLine => lineType != LineType.SingleLine;
        public string text { get => m_Text; set => Set(value, true); }
        public void SetTextWithoutNotify(string input) => Set(input, false);

        void Set(string value, bool notify)
        {
            value = Filter(value ?? "");
            if (m_Text == value) { Refresh(); return; }
            m_Text = value; Refresh();
            if (notify) onValueChanged.Invoke(m_Text);
        }
        string Filter(string value)
        {
            var sb = new StringBuilder();
            foreach (char c in value)
            {
                if (!multiLine && (c == '\n' || c == '\r')) continue;
                if (contentType == ContentType.IntegerNumber || contentType == ContentType.Pin)
                { if (!(c >= '0' && c <= '9') && !(c == '-' && sb.Length == 0 && contentType == ContentType.IntegerNumber)) continue; }
                else if (contentType == ContentType.DecimalNumber)
                { if (!(c >= '0' && c <= '9') && !(c == '-' && sb.Length == 0) && !(c == '.' && sb.ToString().IndexOf('.') < 0)) continue; }
                if (characterLimit > 0 && sb.Length >= characterLimit) break;
                sb.Append(c);
            }
            return sb.ToString();
        }
        void Refresh()
        {
            if (m_TextComponent != null) m_TextComponent.text = contentType == ContentType.Password || contentType == ContentType.Pin ? new string('*', m_Text.Length) : m_Text;
            if (m_Placeholder != null) m_Placeholder.enabled = m_Text.Length == 0;
        }

        /// <summary>
        /// Focus and select-all take effect at once and need no text component. TextMesh Pro defers
        /// activation to its next update.
        /// </summary>
        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable() || isFocused) return;
            isFocused = true; m_SelectAll = true;
        }
        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!isFocused) return;
            isFocused = false; m_SelectAll = false;
            onEndEdit.Invoke(m_Text);
        }
        internal void Type(string s)
        {
            ActivateInputField();
            if (!isFocused) return;
            text = m_SelectAll ? s : m_Text + s;
            m_SelectAll = false;
        }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) ActivateInputField(); }
        public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); ActivateInputField(); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); base.OnDeselect(eventData); }
        protected override void OnDisable() { DeactivateInputField(); base.OnDisable(); }
    }
}
