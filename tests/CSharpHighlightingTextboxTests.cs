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
            chtBox.Text = "{\n{\n}";
            chtBox.Select(3, 0);
            // The caret follows each re-indented line, so ';' lands after the '}' typed before it.
            foreach (char cKey in "\nx\n};")
            {
                chtBox.SelectedText = cKey.ToString();
            }
            Assert.Equal(new[] { "{", "{", "        x", "    };", "}" }, chtBox.Lines);
        }

        [Fact]
        public void WordsBeforeSemicolonAndAtTheEndAreColouredWithoutLoadedClasses()
        {
            CSharpHighlightingTextbox chtBox = CreateBox();
            chtBox.Text = "x = null;\nelse";
            chtBox.ReformatSource();

            Assert.Equal(Color.Blue, ColorOf(chtBox, "null"));
            Assert.Equal(Color.Blue, ColorOf(chtBox, "else"));
            Assert.Equal(chtBox.ForeColor, ColorOf(chtBox, "x"));
        }
    }
}
