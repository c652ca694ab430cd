// Stand-in for the TextMeshPro package (TMPro; no font rendering): TMP_Text/TextMeshProUGUI hold their
// text and parse its <link> tags into textInfo.linkInfo; TMP_TextUtilities.FindIntersectingLink hit-tests the
// text's rectangle with one row per text line and evenly spaced characters; TMP_InputField (focus, text and
// events) and TMP_Dropdown (options, value and events) as data holders.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public struct TMP_LinkInfo
    {
        public TMP_Text textComponent;
        public int hashCode;
        public int linkIdFirstCharacterIndex;
        public int linkIdLength;
        public int linkTextfirstCharacterIndex;
        public int linkTextLength;
        internal string m_Id;
        internal string m_Text;

        public string GetLinkID() { return m_Id ?? string.Empty; }
    }

    public class TMP_TextInfo
    {
        public TMP_Text textComponent;
        public int linkCount;
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
        internal string m_Parsed = string.Empty;

        public TMP_TextInfo() { }
        public TMP_TextInfo(TMP_Text textComponent) { this.textComponent = textComponent; }

        /// <summary>Reads the rich text: visible characters (tags removed) and the &lt;link&gt; spans in them.</summary>
        internal void Parse(string text)
        {
            var sb = new StringBuilder();
            var links = new List<TMP_LinkInfo>();
            int openLink = -1;
            text = text ?? string.Empty;
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                if (ch == '<')
                {
                    int close = text.IndexOf('>', i + 1);
                    if (close > i)
                    {
                        string tag = text.Substring(i + 1, close - i - 1);
                        string lower = tag.ToLowerInvariant();
                        bool known = false;
                        if (lower.StartsWith("link=") || lower == "link")
                        {
                            known = true;
                            string id = tag.Length > 5 ? tag.Substring(5).Trim() : string.Empty;
                            if (id.Length >= 2 && (id[0] == '"' || id[0] == '\'') && id[id.Length - 1] == id[0])
                                id = id.Substring(1, id.Length - 2);
                            // The hash comes from string.GetHashCode, not from TextMeshPro's own
                            // character hash, so hashCode values here differ from the ones the
                            // package would store.
                            var li = new TMP_LinkInfo
                            {
                                textComponent = textComponent,
                                hashCode = id.GetHashCode(),
                                linkIdFirstCharacterIndex = i + 6,
                                linkIdLength = id.Length,
                                linkTextfirstCharacterIndex = sb.Length,
                                m_Id = id,
                            };
                            links.Add(li);
                            openLink = links.Count - 1;
                        }
                        else if (lower == "/link")
                        {
                            known = true;
                            if (openLink >= 0) CloseLink(links, openLink, sb);
                            openLink = -1;
                        }
                        else if (IsRichTag(lower)) known = true;
                        if (known) { i = close; continue; }
                    }
                }
                sb.Append(ch);
            }
            if (openLink >= 0) CloseLink(links, openLink, sb);
            m_Parsed = sb.ToString();
            linkInfo = links.ToArray();
            linkCount = linkInfo.Length;
        }

        static void CloseLink(List<TMP_LinkInfo> links, int index, StringBuilder sb)
        {
            var li = links[index];
            li.linkTextLength = sb.Length - li.linkTextfirstCharacterIndex;
            li.m_Text = sb.ToString(li.linkTextfirstCharacterIndex, li.linkTextLength);
            links[index] = li;
        }

        static readonly string[] s_RichTags =
        {
            "b", "i", "u", "s", "color", "size", "font", "material", "sprite", "style", "mark", "alpha", "align",
            "cspace", "mspace", "voffset", "indent", "line-height", "line-indent", "lowercase", "uppercase",
            "smallcaps", "nobr", "noparse", "pos", "margin", "rotate", "sub", "sup", "width", "gradient", "allcaps",
            "br", "space", "page",
        };

        static bool IsRichTag(string lower)
        {
            string t = lower.StartsWith("/") ? lower.Substring(1) : lower;
            if (t.StartsWith("#")) return true;
            foreach (var n in s_RichTags)
                if (t == n || t.StartsWith(n + "=") || t.StartsWith(n + " ")) return true;
            return false;
        }
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected float m_fontSize = 36f;
        [NonSerialized] TMP_TextInfo m_TextInfo;
        [NonSerialized] string m_ParsedFor;

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value ?? string.Empty; }
        }

        public float fontSize { get { return m_fontSize; } set { m_fontSize = value; } }

        public void SetText(string sourceText) { SetText(sourceText, true); }

        public void SetText(string sourceText, bool syncTextInputBox) { text = sourceText; }

        /// <summary>Characters and links of the current text (parsed again when the text changed).</summary>
        public TMP_TextInfo textInfo
        {
            // Here reading textInfo reparses as soon as the text string changes; TextMeshPro
            // refreshes it only when the mesh is regenerated, on the canvas update or through
            // ForceMeshUpdate.
            get
            {
                if (m_TextInfo == null) m_TextInfo = new TMP_TextInfo(this);
                if (!ReferenceEquals(m_ParsedFor, m_text)) ForceMeshUpdate();
                return m_TextInfo;
            }
        }

        /// <summary>The text without its rich-text tags (what a reader sees).</summary>
        public string GetParsedText() { return textInfo.m_Parsed; }

        /// <summary>
        /// Both flags are ignored and no mesh or character geometry is built: the call only
        /// reparses tags and links, where TextMeshPro regenerates the whole text layout.
        /// </summary>
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            if (m_TextInfo == null) m_TextInfo = new TMP_TextInfo(this);
            m_TextInfo.Parse(m_text);
            m_ParsedFor = m_text;
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public static class TMP_TextUtilities
    {
        /// <summary>Index of the link under the screen position, or -1. The text's rectangle is split into one row per
        /// line of the parsed text and each row into evenly spaced characters (no glyph metrics here).</summary>
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            if (text == null) return -1;
            var info = text.textInfo;
            if (info.linkCount == 0) return -1;
            Rect r;
            if (!UIHelpers.ScreenRect(text.transform, camera, out r) || !r.Contains(new Vector2(position.x, position.y)))
                return -1;
            var lines = info.m_Parsed.Split('\n');
            int row = Mathf.Clamp((int)((r.yMax - position.y) / r.height * lines.Length), 0, lines.Length - 1);
            int start = 0;
            for (int i = 0; i < row; i++) start += lines[i].Length + 1;
            string line = lines[row];
            if (line.Length == 0) return -1;
            int col = Mathf.Clamp((int)((position.x - r.xMin) / r.width * line.Length), 0, line.Length - 1);
            int charIndex = start + col;
            for (int i = 0; i < info.linkCount; i++)
            {
                var li = info.linkInfo[i];
                if (charIndex >= li.linkTextfirstCharacterIndex && charIndex < li.linkTextfirstCharacterIndex + li.linkTextLength)
                    return i;
            }
            return -1;
        }
    }

    // ------------------------------------------------------------------ input field

    public class TMP_InputField : Selectable, IPointerClickHandler
    {
        public enum ContentType
        {
            Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom
        }

        public enum InputType { Standard, AutoCorrect, Password }

        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }

        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }

        [SerializeField] TMP_Text m_TextComponent;
        [SerializeField] Graphic m_Placeholder;
        [SerializeField] ContentType m_ContentType = ContentType.Standard;
        [SerializeField] InputType m_InputType = InputType.Standard;
        [SerializeField] LineType m_LineType = LineType.SingleLine;
        [SerializeField] int m_CharacterLimit;
        [SerializeField] bool m_ReadOnly;
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] SubmitEvent m_OnSubmit = new SubmitEvent();
        [SerializeField] SelectionEvent m_OnSelect = new SelectionEvent();
        [SerializeField] SelectionEvent m_OnDeselect = new SelectionEvent();
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        [NonSerialized] bool m_AllowInput;
        [NonSerialized] bool m_ShouldActivateNextUpdate;

        public TMP_Text textComponent { get { return m_TextComponent; } set { m_TextComponent = value; } }
        public Graphic placeholder { get { return m_Placeholder; } set { m_Placeholder = value; } }
        public InputType inputType { get { return m_InputType; } set { m_InputType = value; } }
        public LineType lineType { get { return m_LineType; } set { m_LineType = value; } }
        public bool readOnly { get { return m_ReadOnly; } set { m_ReadOnly = value; } }

        public SubmitEvent onEndEdit { get { return m_OnEndEdit ?? (m_OnEndEdit = new SubmitEvent()); } set { m_OnEndEdit = value; } }
        public SubmitEvent onSubmit { get { return m_OnSubmit ?? (m_OnSubmit = new SubmitEvent()); } set { m_OnSubmit = value; } }
        public SelectionEvent onSelect { get { return m_OnSelect ?? (m_OnSelect = new SelectionEvent()); } set { m_OnSelect = value; } }
        public SelectionEvent onDeselect { get { return m_OnDeselect ?? (m_OnDeselect = new SelectionEvent()); } set { m_OnDeselect = value; } }
        public OnChangeEvent onValueChanged { get { return m_OnValueChanged ?? (m_OnValueChanged = new OnChangeEvent()); } set { m_OnValueChanged = value; } }

        /// <summary>True while the field takes the keyboard (set one frame after ActivateInputField, as in the engine).</summary>
        public bool isFocused { get { return m_AllowInput; } }

        public string text
        {
            get { return m_Text; }
            set { SetText(value, true); }
        }

        public void SetTextWithoutNotify(string input) { SetText(input, false); }

        protected virtual void SetText(string value, bool sendCallback)
        {
            value = value ?? string.Empty;
            if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit) value = value.Substring(0, m_CharacterLimit);
            if (m_Text == value) return;
            m_Text = value;
            if (m_TextComponent != null) m_TextComponent.text = DisplayText(value);
            if (m_Placeholder != null) m_Placeholder.enabled = value.Length == 0;
            if (sendCallback) onValueChanged.Invoke(m_Text);
        }

        internal string DisplayText(string value)
        {
            return m_InputType == InputType.Password || m_ContentType == ContentType.Password || m_ContentType == ContentType.Pin
                ? new string('*', value.Length)
                : value;
        }

        /// <summary>Asks for the keyboard; the field becomes focused at the end of the next frame.</summary>
        public void ActivateInputField()
        {
            if (!isActiveAndEnabled || !IsInteractable()) return;
            if (m_AllowInput) return;
            m_ShouldActivateNextUpdate = true;
        }

        internal void ActivateInputFieldInternal()
        {
            m_ShouldActivateNextUpdate = false;
            if (m_AllowInput || !isActiveAndEnabled) return;
            var es = EventSystem.current;
            // With no EventSystem this still selects the field through Selectable's static
            // selection; TextMeshPro's field needs an EventSystem to take focus.
            if (es != null && es.currentSelectedGameObject != gameObject && !es.alreadySelecting) es.SetSelectedGameObject(gameObject);
            else if (es == null && s_SelectedWithoutSystem != this) Select();
            m_AllowInput = true;
        }

        public void DeactivateInputField(bool clearSelection = false)
        {
            m_ShouldActivateNextUpdate = false;
            if (!m_AllowInput) return;
            m_AllowInput = false;
            onEndEdit.Invoke(m_Text);
            if (clearSelection)
            {
                var es = EventSystem.current;
                if (es != null && es.currentSelectedGameObject == gameObject && !es.alreadySelecting) es.SetSelectedGameObject(null);
            }
        }

        // focus is runtime state: a copy made by Instantiate starts unfocused
        protected override void Awake()
        {
            base.Awake();
            m_AllowInput = false;
            m_ShouldActivateNextUpdate = false;
        }

        protected virtual void LateUpdate()
        {
            if (m_ShouldActivateNextUpdate)
            {
                if (!isActiveAndEnabled || !IsInteractable()) { m_ShouldActivateNextUpdate = false; return; }
                ActivateInputFieldInternal();
            }
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            onSelect.Invoke(m_Text);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
            onDeselect.Invoke(m_Text);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
            ActivateInputField();
        }

        /// <summary>Enter on a focused single-line field: onSubmit (stand-in console helper).</summary>
        internal void Submit()
        {
            if (!m_AllowInput) return;
            onSubmit.Invoke(m_Text);
        }
    }

    // ------------------------------------------------------------------ dropdown

    public class TMP_Dropdown : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] string m_Text;
            [SerializeField] Sprite m_Image;

            public string text { get { return m_Text; } set { m_Text = value; } }
            public Sprite image { get { return m_Image; } set { m_Image = value; } }

            public OptionData() { }
            public OptionData(string text) { m_Text = text; }
        }

        [Serializable]
        public class OptionDataList
        {
            [SerializeField] List<OptionData> m_Options = new List<OptionData>();
            public List<OptionData> options { get { return m_Options; } set { m_Options = value; } }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] TMP_Text m_CaptionText;
        [SerializeField] Image m_CaptionImage;
        [SerializeField] int m_Value;
        [SerializeField] OptionDataList m_Options = new OptionDataList();
        [SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();

        public TMP_Text captionText { get { return m_CaptionText; } set { m_CaptionText = value; RefreshShownValue(); } }

        public List<OptionData> options
        {
            get { if (m_Options == null) m_Options = new OptionDataList(); return m_Options.options; }
            set { if (m_Options == null) m_Options = new OptionDataList(); m_Options.options = value; RefreshShownValue(); }
        }

        public DropdownEvent onValueChanged
        {
            get { return m_OnValueChanged ?? (m_OnValueChanged = new DropdownEvent()); }
            set { m_OnValueChanged = value; }
        }

        public int value
        {
            get { return m_Value; }
            set { SetValue(value, true); }
        }

        public void SetValueWithoutNotify(int input) { SetValue(input, false); }

        void SetValue(int v, bool sendCallback)
        {
            v = Mathf.Clamp(v, 0, options.Count - 1);
            if (v < 0) v = 0;
            if (m_Value == v) return;
            m_Value = v;
            RefreshShownValue();
            if (sendCallback) onValueChanged.Invoke(m_Value);
        }

        public void RefreshShownValue()
        {
            var opts = options;
            var data = opts.Count > 0 && m_Value >= 0 && m_Value < opts.Count ? opts[m_Value] : null;
            if (m_CaptionText != null) m_CaptionText.text = data != null && data.text != null ? data.text : string.Empty;
            if (m_CaptionImage != null)
            {
                m_CaptionImage.sprite = data != null ? data.image : null;
                m_CaptionImage.enabled = m_CaptionImage.sprite != null;
            }
        }

        /// <summary>No list to open in the stand-in: the console's "type NAME OPTION" picks an option.</summary>
        public virtual void OnPointerClick(PointerEventData eventData) { }
    }
}
