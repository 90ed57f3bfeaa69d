/*
 * Builds one 1000 by 600 window and runs it. The graph fills the left 600 pixels, the speed meter
 * takes the upper right and the highlighting text box the lower right. Each control is configured
 * fully before AddRange puts it in the window. The text box is coloured only once the window has
 * been shown, so its handle exists by then.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace prireDex.Example
{
    /// <summary>
    /// Opens one window that hosts a Graph, a SpeedMeter and a CSharpHighlightingTextbox.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Windows Forms requires the UI thread to run in a single-threaded apartment.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Form fWindow = new Form();
            fWindow.Text = "prireDex controls";
            fWindow.ClientSize = new Size(1000, 600);

            Graph gGraph = new Graph();
            gGraph.Bounds = new Rectangle(0, 0, 600, 600);
            gGraph.BackColor = Color.Black;
            gGraph.ShowStress = true;
            gGraph.NodeDragEnabled = true;
            gGraph.ZoomWithPlusAndMinus = true;
            // The false argument leaves the node free, as opposed to ManuallyFixed. (180, 220)
            // lies about 156 pixels from (300, 120), longer than the wanted 100, so ShowStress has
            // stress to show.
            Node nCore = gGraph.AddNode("core", false, 300, 120);
            gGraph.AddEdge(nCore, gGraph.AddNode("left", false, 180, 220), 100);
            gGraph.AddEdge(nCore, gGraph.AddNode("right", false, 420, 220), 100);
            // Adds a separate ring of five new nodes and five edges around (300, 430). The test of
            // a six-sided ring shows how the arguments are used.
            gGraph.DrawPoly(5, 80, 300, 430);

            SpeedMeter smMeter = new SpeedMeter();
            smMeter.Bounds = new Rectangle(600, 0, 400, 300);
            smMeter.Value = 65;

            CSharpHighlightingTextbox chtSource = new CSharpHighlightingTextbox();
            chtSource.Bounds = new Rectangle(600, 300, 400, 300);
            // Loading Graph's assembly lets type names such as Graph be coloured as classes.
            chtSource.LoadClasses(new[] { typeof(Graph).Assembly });
            // The tab is turned into four spaces when ReformatSource runs after the window is
            // shown.
            chtSource.Text = "public class Demo\n{\n\tpublic Graph gGraph = null;\n}\n";

            fWindow.Controls.AddRange(new Control[] { gGraph, smMeter, chtSource });
            // Colours stick once the box's handle exists.
            fWindow.Shown += (oSender, eaArgs) => chtSource.ReformatSource();
            Application.Run(fWindow);
        }
    }
}
