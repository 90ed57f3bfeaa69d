/*
 * A RichTextBox that colours C# keywords and loaded type names, and that indents lines by brace
 * depth as the user types. Each TextChanged re-indents and recolours only the caret's line, while
 * ReformatSource recolours the whole text. Both paths walk the words that GetWords produces
 * lazily, and they read the shared iIteratorIndex to find where each word starts. FormatWord then
 * colours each word by moving the selection over it. The formatting routines set bHighlighting
 * before they edit, which stops TextChanged from recursing and holds back message 0x000F in
 * WndProc, and they restore the user's selection afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Windows.Forms;

namespace prireDex
{
    public class CSharpHighlightingTextbox : RichTextBox
    {
        private Stack<String> sExpectedBlockClosings;
        private String[] arstrKeywords, arstrClasses, arstrSeperators;
        private Color cKeywordColor, cClassColor, cStringColor;
        /// <summary>
        /// Start offset of the word GetWords has most recently yielded, within the string given to
        /// GetWords. Callers must read it while the iterator is paused at that word, because
        /// resuming moves it past the next separator.
        /// </summary>
        private int iIteratorIndex;
        /// <summary>
        /// True while the control changes its own text, selection or colours. While it is set,
        /// TextChanged does nothing and WndProc drops message 0x000F.
        /// </summary>
        private Boolean bHighlighting;
        /// <summary>
        /// One indentation level. IndentLine writes one copy per brace level, and ReformatSource
        /// turns each tab into one copy.
        /// </summary>
        private String strTab = "    ";

        public CSharpHighlightingTextbox()
        {
            this.InitializeComponent();
            this.sExpectedBlockClosings = new Stack<string>();
            this.cKeywordColor = Color.Blue;
            this.cClassColor = Color.SkyBlue;
            this.cStringColor = Color.DarkRed;
            // An empty array rather than null lets BinarySearch in FormatWord run before
            // LoadClasses, since a null array would make it throw.
            this.arstrClasses = new String[0];
            this.CreateKeywords();
            this.CreateSeperators();
            // The handler looks words up in arstrKeywords and arstrSeperators, which are built
            // above.
            this.TextChanged += this.CSharpHighlightingTextbox_TextChanged;
        }

        private void CSharpHighlightingTextbox_TextChanged(Object sender, EventArgs e)
        {
            // Edits the control makes itself, such as the SelectedText assignment in IndentLine,
            // also raise TextChanged; the flag keeps them from re-entering here.
            if (!this.bHighlighting)
            {
                // Indenting comes first because it shifts the line's characters. FormatCurrentLine
                // then reads the restored caret to find the same line and colours it at its new
                // offsets.
                this.IndentLineCurrentLine();
                this.FormatCurrentLine();
            }
        }

        public void ReformatSource()
        {
            // Assigning Text raises TextChanged while bHighlighting is clear, so the caret's line
            // is indented and coloured once before FormatLines recolours all the text. No other
            // line is re-indented.
            this.Text = this.Text.Replace("\t", this.strTab);
            this.FormatLines();
        }

        public void FormatCurrentLine()
        {
            this.FormatLine(this.Text.Take(this.SelectionStart).Count(cChar => cChar == '\n'));
        }

        public void IndentLineCurrentLine()
        {
            this.IndentLine(this.Text.Take(this.SelectionStart).Count(cChar => cChar == '\n'));
        }

        private void IndentLine(Int32 iLineIndex)
        {
            this.bHighlighting = true;
            Int32 iSelectionStart = this.SelectionStart;
            Int32 iSelectionLength = this.SelectionLength;
            // An out-of-range line is left alone, but the saved selection is still put back below.
            if (iLineIndex < this.Lines.Length)
            {
                Int32 iCurrentLineCharIndex = this.Lines.Take(iLineIndex).Sum(strLine => strLine.Length + 1);
                if (iCurrentLineCharIndex > 0)
                {
                    if (this.Text[iCurrentLineCharIndex - 1] == '\n')
                    {
                        StringBuilder stbLine = new StringBuilder();
                        Int32 iLineIndention = this.GetLineIndention(iLineIndex);
                        this.SelectionStart = iCurrentLineCharIndex;
                        this.SelectionLength = this.Lines[iLineIndex].Length;
                        // A negative level from unmatched '}' leaves this loop without a pass, so
                        // such a line gets no indentation.
                        for (Int32 i = 0; i < iLineIndention; i++)
                        {
                            stbLine.Append(this.strTab);
                        }
                        // Existing leading whitespace is dropped and rebuilt, so re-running on a
                        // line whose level has not changed produces the same text.
                        stbLine.Append(this.SelectedText.TrimStart());  
                        String strLine = stbLine.ToString();
                        // The caret moves with the line's text, so typing continues where it was,
                        // past the indentation inserted on a fresh empty line.
                        iSelectionStart += strLine.Length - this.SelectionLength;
                        // For example, the line "  x" at level 1 becomes "    x", which is 5
                        // characters in place of 3, so the saved caret moves right by 2.
                        this.SelectedText = strLine;
                    }
                }
            }
            this.bHighlighting = false;
            this.SelectionStart = iSelectionStart;
            this.SelectionLength = iSelectionLength;
        }

        /// <summary>
        /// Nesting level of a line: +1 for each earlier line containing '{' and -1 for each
        /// containing '}', with each brace kind counted once per line however many it has. Braces
        /// inside strings or comments count too. The level is one less if the line itself contains
        /// '}', so a closing brace lines up with its opening line. For example, the lines "{",
        /// "x;", "}" get levels 0, 1 and 0.
        /// </summary>
        private Int32 GetLineIndention(Int32 iLineIndex)
        {
            Int32 iIndention = 0;
            for (Int32 i = 0; i < iLineIndex && i < this.Lines.Length; i++)
            {
                if (this.Lines[i].Contains("{"))
                {
                    iIndention += 1;
                }
                if (this.Lines[i].Contains("}"))
                {
                    iIndention -= 1;
                }
            }
            if (iLineIndex < this.Lines.Length && this.Lines[iLineIndex].Contains("}"))
            {
                iIndention -= 1;
            }
            return iIndention;
        }

        /// <summary>
        /// GetWords runs over Text itself here, so iIteratorIndex is already an absolute offset.
        /// </summary>
        private void FormatLines()
        {
            this.bHighlighting = true;
            Int32 iSelectionStart = this.SelectionStart;
            Int32 iSelectionLength = this.SelectionLength;
            foreach (String strWord in this.GetWords(this.Text))
            {
                this.FormatWord(strWord, this.iIteratorIndex);
            }
            this.bHighlighting = false;
            this.SelectionStart = iSelectionStart;
            this.SelectionLength = iSelectionLength;
        }

        /// <summary>
        /// Word offsets from GetWords are relative to the line, so the line's start offset is added
        /// to each one.
        /// </summary>
        private void FormatLine(Int32 iLineIndex)
        {
            if (iLineIndex < this.Lines.Length)
            {
                this.bHighlighting = true;
                // Computed the same way as in IndentLine, with one extra character per earlier
                // line.
                Int32 iHighlighterAddition = this.Lines.Take(iLineIndex).Sum(strLine => strLine.Length + 1);
                Int32 iSelectionStart = this.SelectionStart;
                Int32 iSelectionLength = this.SelectionLength;
                foreach (String strWord in this.GetWords(this.Lines[iLineIndex]))
                {
                    this.FormatWord(strWord, this.iIteratorIndex + iHighlighterAddition);
                }
                this.bHighlighting = false;
                this.SelectionStart = iSelectionStart;
                this.SelectionLength = iSelectionLength;
            }
        }

        /// <summary>
        /// While bHighlighting is set, messages with id 0x000F are answered with a zero result and
        /// never reach the base control; all other messages pass through.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == 0x000F && this.bHighlighting)
            {
                m.Result = IntPtr.Zero;
            }
            else
            {
                base.WndProc(ref m);
            }
        }

        /// <summary>
        /// The keyword and class arrays must be sorted with the default comparer for BinarySearch
        /// to work. arstrClasses is empty until LoadClasses fills it, so no word is a class before.
        /// Words matching neither list are reset to ForeColor so color left from an earlier edit
        /// is cleared.
        /// </summary>
        private void FormatWord(String strWord, Int32 iIndex)
        {
            this.SelectionStart = iIndex;
            this.SelectionLength = strWord.Length;
            // BinarySearch returns a negative number for a missing word, so > -1 means found. A
            // keyword takes precedence over a class of the same name.
            if (Array.BinarySearch(this.arstrKeywords, strWord) > -1)
            {
                this.SelectionColor = this.cKeywordColor;
            }
            else if (Array.BinarySearch(this.arstrClasses, strWord) > -1)
            {
                this.SelectionColor = this.cClassColor;
            }
            else
            {
                this.SelectionColor = this.ForeColor;
            }
        }

        /// <summary>
        /// Yields the text before each separator, including empty strings between adjacent
        /// separators, and last the text after the last separator, where there is any. Example:
        /// "a.bc" yields "a" at 0 and "bc" at 2. Mono's RichTextBox fails to paint after an empty
        /// range at a line's end is coloured.
        /// </summary>
        private IEnumerable<String> GetWords(String strText)
        {
            // This reset happens on the first MoveNext, not when GetWords is called, because an
            // iterator body runs lazily.
            this.iIteratorIndex = 0;
            Int32 iCharIndex = 0;
            StringBuilder stbWord = new StringBuilder();
            foreach (Char cChar in strText)
            {
                if (Array.BinarySearch(this.arstrSeperators, cChar.ToString()) > -1)
                {
                    // The caller runs while the iterator is paused here, so it still sees
                    // iIteratorIndex at this word's start; the update below takes effect only when
                    // the next word is requested.
                    yield return stbWord.ToString();
                    stbWord.Remove(0, stbWord.Length);
                    this.iIteratorIndex = iCharIndex + 1;
                }
                else
                {
                    stbWord.Append(cChar);
                }
                iCharIndex++;
            }
            // A trailing separator yields no final empty word, unlike adjacent separators inside
            // the text.
            if (stbWord.Length > 0)
            {
                yield return stbWord.ToString();
            }
        }

        /// <summary>
        /// Only these characters end a word; '"' does not. The array is sorted because GetWords
        /// looks it up with BinarySearch.
        /// </summary>
        private void CreateSeperators()
        {
            List<String> lstSeperators = new List<String>();
            // Characters not listed, such as '#', '_' and digits, stay inside words, so "#region"
            // and "my_name" are single words.
            lstSeperators.Add(" ");
            lstSeperators.Add("\n");
            lstSeperators.Add("\r");
            lstSeperators.Add("\t");
            lstSeperators.Add(".");
            lstSeperators.Add("+");
            lstSeperators.Add("(");
            lstSeperators.Add(")");
            lstSeperators.Add("{");
            lstSeperators.Add("}");
            lstSeperators.Add("[");
            lstSeperators.Add("]");
            lstSeperators.Add("-");
            lstSeperators.Add("*");
            lstSeperators.Add("/");
            lstSeperators.Add("%");
            lstSeperators.Add("&");
            lstSeperators.Add("|");
            lstSeperators.Add("^");
            lstSeperators.Add("!");
            lstSeperators.Add("~");
            lstSeperators.Add("<");
            lstSeperators.Add(">");
            lstSeperators.Add("=");
            lstSeperators.Add("?");
            lstSeperators.Add(";");
            lstSeperators.Add(",");
            this.arstrSeperators = lstSeperators.ToArray();
            Array.Sort(this.arstrSeperators);
        }
 
        private void CreateKeywords()
        {
            // Preprocessor words keep their '#' because '#' is not a separator. The array is
            // sorted after filling, so the order of these Add calls does not matter.
            List<String> lstKeywords = new List<String>();
            lstKeywords.Add("in");
            lstKeywords.Add("as");
            lstKeywords.Add("if");
            lstKeywords.Add("do");
            lstKeywords.Add("is");
            lstKeywords.Add("new");
            lstKeywords.Add("out");
            lstKeywords.Add("ref");
            lstKeywords.Add("int");
            lstKeywords.Add("try");
            lstKeywords.Add("for");
            lstKeywords.Add("null");
            lstKeywords.Add("goto");
            lstKeywords.Add("case");
            lstKeywords.Add("base");
            lstKeywords.Add("uint");
            lstKeywords.Add("char");
            lstKeywords.Add("this");
            lstKeywords.Add("bool");
            lstKeywords.Add("true");
            lstKeywords.Add("byte");
            lstKeywords.Add("void");
            lstKeywords.Add("lock");
            lstKeywords.Add("else");
            lstKeywords.Add("long");
            lstKeywords.Add("enum");
            lstKeywords.Add("throw");
            lstKeywords.Add("float");
            lstKeywords.Add("ulong");
            lstKeywords.Add("fixed");
            lstKeywords.Add("catch");
            lstKeywords.Add("break");
            lstKeywords.Add("class");
            lstKeywords.Add("while");
            lstKeywords.Add("short");
            lstKeywords.Add("event");
            lstKeywords.Add("const");
            lstKeywords.Add("sbyte");
            lstKeywords.Add("using");
            lstKeywords.Add("false");
            lstKeywords.Add("struct");
            lstKeywords.Add("public");
            lstKeywords.Add("unsafe");
            lstKeywords.Add("switch");
            lstKeywords.Add("ushort");
            lstKeywords.Add("extern");
            lstKeywords.Add("params");
            lstKeywords.Add("typeof");
            lstKeywords.Add("sealed");
            lstKeywords.Add("sizeof");
            lstKeywords.Add("double");
            lstKeywords.Add("static");
            lstKeywords.Add("string");
            lstKeywords.Add("return");
            lstKeywords.Add("object");
            lstKeywords.Add("private");
            lstKeywords.Add("foreach");
            lstKeywords.Add("virtual");
            lstKeywords.Add("default");
            lstKeywords.Add("finally");
            lstKeywords.Add("checked");
            lstKeywords.Add("decimal");
            lstKeywords.Add("partial");
            lstKeywords.Add("abstract");
            lstKeywords.Add("explicit");
            lstKeywords.Add("operator");
            lstKeywords.Add("override");
            lstKeywords.Add("readonly");
            lstKeywords.Add("implicit");
            lstKeywords.Add("continue");
            lstKeywords.Add("volatile");
            lstKeywords.Add("delegate");
            lstKeywords.Add("internal");
            lstKeywords.Add("protected");
            lstKeywords.Add("unchecked");
            lstKeywords.Add("namespace");
            lstKeywords.Add("interface");
            lstKeywords.Add("stackalloc");
            lstKeywords.Add("#if");
            lstKeywords.Add("#else");
            lstKeywords.Add("#elif");
            lstKeywords.Add("#endif");
            lstKeywords.Add("#define");
            lstKeywords.Add("#undef");
            lstKeywords.Add("#warning");
            lstKeywords.Add("#error");
            lstKeywords.Add("#text");
            lstKeywords.Add("#region");
            lstKeywords.Add("#endregion");
            this.arstrKeywords = lstKeywords.ToArray();
            Array.Sort(this.arstrKeywords);
        }

        /// <summary>
        /// Collects the simple type names from each given assembly and from each assembly it
        /// directly references, one level deep, then sorts them for the BinarySearch in FormatWord.
        /// A name repeated across namespaces or assemblies is kept once, and generic definitions
        /// keep their arity suffix, as in List`1. An exception from Assembly.Load or GetTypes
        /// propagates and leaves the previous arstrClasses in place.
        /// </summary>
        public void LoadClasses(System.Reflection.Assembly[] arAssemblies)
        {
            List<String> lstClasses = new List<String>();
            foreach (System.Reflection.Assembly a in arAssemblies)
            {
                this.LoadClassesFromAssembly(a, lstClasses);
                System.Reflection.AssemblyName[] arAssemblyNames = a.GetReferencedAssemblies();
                foreach (System.Reflection.AssemblyName an in arAssemblyNames)
                {
                    this.LoadClassesFromAssembly(System.Reflection.Assembly.Load(an), lstClasses);
                }
            }
            this.arstrClasses = lstClasses.ToArray();
            Array.Sort(this.arstrClasses);
        }

        private void LoadClassesFromAssembly(System.Reflection.Assembly a, List<String> lstrClasses)
        {
            foreach (Type c in a.GetTypes())
            {
                if (!lstrClasses.Contains(c.Name))
                {
                    lstrClasses.Add(c.Name);
                }
            }
        }

        private Boolean IsNumber(Char cChar)
        {
            return cChar >= '0' && cChar <= '9';
        }

        /// <summary>
        /// Every character must be 0-9; the check runs in the for-loop's iterator and stops at the
        /// first non-digit. An empty string returns true, and "12a" returns false after 'a' is
        /// checked.
        /// </summary>
        private Boolean IsNumber(String strString)
        {
            Boolean bIsNumber = true;
            Char[] arChars = strString.ToCharArray();
            for (int i = 0; bIsNumber && i < arChars.Length; bIsNumber = this.IsNumber(arChars[i]), i++)
            {
            }
            return bIsNumber;
        }

        private Boolean IsHex(Char cChar)
        {
            return cChar >= '0' && cChar <= '9' || cChar >= 'a' && cChar <= 'f' || cChar >= 'A' && cChar <= 'F';
        }

        /// <summary>
        /// True only for a lowercase "0x" prefix followed by hex digits of either case. "0x" alone
        /// gives true because nothing follows it to check, and "0X1F" gives false.
        /// </summary>
        private Boolean IsHex(String strString)
        {
            if (strString.Length < 2)
            {
                return false;
            }
            Boolean bIsHex = strString.StartsWith("0x");
            Char[] arChars = strString.Substring(2).ToCharArray();
            for (Int32 i = 0; bIsHex && i < arChars.Length; bIsHex = this.IsHex(arChars[i]), i++)
            {
            }
            return bIsHex;
        }

        /// <summary>
        /// AcceptsTab makes Tab insert a tab character instead of moving focus, and DetectUrls off
        /// keeps the control from styling links over the colours. The monospaced Courier New font
        /// lets the space indentation line up.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AcceptsTab = true;
            this.DetectUrls = false;
            this.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((Byte)(0)));
            this.ResumeLayout(false);
        }
    }
}
