// Stand-in for the TextMesh Pro plug-in (TMPro: TMP_Text, TextMeshProUGUI, TMP_InputField, TMP_Dropdown); not its code.
// No font engine: text is kept as state, nothing is laid out or drawn (textBounds stays empty).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        protected string m_text = string.Empty;

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value ?? string.Empty; }
        }

        public float fontSize { get; set; } = 36f;

        /// <summary>Bounds of the laid-out text; with no font engine it is an empty box at the origin.</summary>
        public Bounds textBounds { get { return new Bounds(Vector3.zero, Vector3.zero); } }

        public virtual void ForceMeshUpdate() { }

        public void SetText(string sourceText)
        {
            text = sourceText;
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : InputFieldBase<TMP_Text> { public TMP_InputField() : base((c, s) => c.text = s) { } }

    public class TMP_Dropdown : DropdownBase<TMP_Text> { public TMP_Dropdown() : base((c, s) => c.text = s) { } }
}
