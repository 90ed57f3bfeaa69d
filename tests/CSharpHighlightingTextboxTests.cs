/*
 * Checks how the highlighting text box reformats and colours source. ReformatSource turns a tab
 * into four spaces and colours keywords blue. Type names from loaded assemblies become sky blue,
 * and other words keep the fore colour. Lines typed key by key are indented by brace depth.
 * CreateBox builds the handle first, and ColorOf reads the colour of a word by selecting it.
 */
using System.Drawing;
using Xunit;

namespace prireDex.Tests
{
    public class CSharpHighlightingTextboxTests
    {
        // Under Mono colours stick only once the control's handle exists.
        private static CSharpHighlightingTextbox CreateBox()
        {
            CSharpHighlightingTextbox chtBox = new CSharpHighlightingTextbox();
            chtBox.CreateControl();
            return chtBox;
        }

        /// <summary>
        /// Only the first occurrence is checked, so a word must not appear earlier inside another
        /// word; "Graph" comes before "gGraph" in the test text.
        /// </summary>
        private static Color ColorOf(CSharpHighlightingTextbox chtBox, string strWord)
        {
            chtBox.Select(chtBox.Text.IndexOf(strWord), strWord.Length);
            return chtBox.SelectionColor;
        }

        [Fact]
        public void ReformatSourceColoursKeywordsAndLoadedClasses()
        {
            CSharpHighlightingTextbox chtBox = CreateBox();
            chtBox.LoadClasses(new[] { typeof(Graph).Assembly });
            chtBox.Text = "\tpublic Graph gGraph ";
            chtBox.ReformatSource();

            // The tab became four spaces and the trailing space is kept.
            Assert.Equal("    public Graph gGraph ", chtBox.Text);
            Assert.Equal(Color.Blue, ColorOf(chtBox, "public"));
            Assert.Equal(Color.SkyBlue, ColorOf(chtBox, "Graph"));
            Assert.Equal(chtBox.ForeColor, ColorOf(chtBox, "gGraph"));
        }

        [Fact]
        public void TypedLinesAreIndentedByBraceDepth()
        {
            CSharpHighlightingTextbox chtBox = CreateBox();
            chtBox.LoadClasses(new[] { typeof(Graph).Assembly });
            // Only the first line wraps, so display lines and the text's lines differ.
            chtBox.Width = 200;
            chtBox.Text = "{ x x x x x x x x x x x x x x x x x x x x x x x x x x x x x x\n{";
            chtBox.Select(chtBox.TextLength, 0);
            // The caret follows each re-indented line, so ';' lands after the '}' typed before it.
            // The box repaints after each key, as on screen.
            Bitmap bmScreen = new Bitmap(200, 100);
            // Trace: after the Enter, the new line sits inside two open braces and gets eight
            // spaces. Typing '}' re-indents its line to four. The ';' follows it, giving "    };".
            // The last '}' closes the outer brace, so its line has no indent.
            foreach (char cKey in "\nint a\n};\n}")
            {
                chtBox.SelectedText = cKey.ToString();
                chtBox.DrawToBitmap(bmScreen, new Rectangle(0, 0, 200, 100));
            }
            Assert.Equal(new[] { "{ x x x x x x x x x x x x x x x x x x x x x x x x x x x x x x", "{", "        int a", "    };", "}" }, chtBox.Lines);
            Assert.Equal(Color.Blue, ColorOf(chtBox, "int"));
        }

        [Fact]
        public void WordsBeforeSemicolonAndAtTheEndAreColouredWithoutLoadedClasses()
        {
            CSharpHighlightingTextbox chtBox = CreateBox();
            // "null" ends at ';' and "else" at the end of the text, so words ended by something
            // other than a space are coloured too.
            chtBox.Text = "x = null;\nelse";
            chtBox.ReformatSource();

            Assert.Equal(Color.Blue, ColorOf(chtBox, "null"));
            Assert.Equal(Color.Blue, ColorOf(chtBox, "else"));
            Assert.Equal(chtBox.ForeColor, ColorOf(chtBox, "x"));
        }
    }
}
