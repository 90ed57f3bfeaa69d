/*
 * Exercises the Graph control without a window. It covers adding, finding and deleting nodes and
 * edges, and keeping nodes ordered by ID. It also checks mouse picking, dragging and panning,
 * stress colours and labels, zoom around the mouse point, the line, grid and ring helpers, and
 * drawing to a bitmap. Raise calls the control's protected On handlers through reflection, so each
 * test feeds the input events straight into the control.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// libgdiplus measures and draws text with pango, which is not thread-safe: the controls are
// tested one at a time, as on one UI thread.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace prireDex.Tests
{
    public class GraphTests
    {
        // Drives the control's own protected handlers, as the window system does.
        private static void Raise(Graph gGraph, string strHandler, EventArgs eaArgs)
        {
            // GetMethod returns null for a misspelled handler name, and then Invoke throws a
            // NullReferenceException.
            typeof(Graph).GetMethod(strHandler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(gGraph, new object[] { eaArgs });
        }

        private static void Mouse(Graph gGraph, string strHandler, MouseButtons mbButton, int iX, int iY)
        {
            // Always one click and a wheel delta of zero; the wheel test builds its own arguments.
            Raise(gGraph, strHandler, new MouseEventArgs(mbButton, 1, iX, iY, 0));
        }

        [Fact]
        public void NodesAndEdgesAreAddedAndDeleted()
        {
            Graph gGraph = new Graph();
            Node nA = gGraph.AddNode("a", false);
            Node nB = gGraph.AddNode("b", true, 10, 20);
            Node nC = new Node();
            gGraph.AddNode(nC);
            // IDs are handed out 0, 1, 2 in adding order, also for a Node added as an object.
            Assert.Equal(new double[] { 0, 1, 2 }, new[] { nA.ID, nB.ID, nC.ID });
            Assert.Equal(new Point(10, 20), new Point((int)nB.X, (int)nB.Y));
            Assert.True(nB.ManuallyFixed);
            Assert.Same(nB, gGraph.GetNode(1));

            Edge eAB = gGraph.AddEdge(nA, nB, 50);
            // ID 7 does not exist, so AddEdge creates that node, which raises the count to 4.
            Edge eCD = gGraph.AddEdge(2, 7, 30);
            Assert.Same(nC, eCD.From);
            Assert.Equal(7, eCD.To.ID);
            Assert.Equal(4, gGraph.GetNodes().Length);
            // Unlike the ID overload, passing a Node that is not in the graph is refused.
            Assert.Throws<ArgumentException>(() => gGraph.AddEdge(nA, new Node(), 10));
            // The edge was added from A to B but is found from B to A, so the lookup ignores
            // direction.
            Assert.Equal(new[] { eAB }, gGraph.GetEdge(nB, nA));

            gGraph.AddEdge(nB, nC, 10);
            // Deleting a node also removes its edges, here B to C.
            gGraph.DeleteNode(nC);
            Assert.Equal(new[] { eAB }, gGraph.GetEdges());
            gGraph.AddEdge(nB, gGraph.GetNode(7), 10);
            gGraph.DeleteNode(7);
            Assert.Equal(new[] { eAB }, gGraph.GetEdges());
            Assert.Equal(new[] { nA, nB }, gGraph.GetNodes());

            // Deleting also ignores direction: (B, A) removes the A to B edge.
            gGraph.DeleteEdge(nB, nA);
            Assert.Empty(gGraph.GetEdges());
            gGraph.ClearAll();
            Assert.Empty(gGraph.GetNodes());
        }

        [Fact]
        public void MousePicksDragsAndPans()
        {
            Graph gGraph = new Graph();
            Node nNode = gGraph.AddNode("n", false, 100, 100);
            Node nClicked = new Node();
            Node nReleased = null;
            gGraph.OnNodeMouseDown += (oSender, ncArgs) => nClicked = ncArgs.ClickedNode;
            gGraph.OnNodeMouseUp += (oSender, ncArgs) => nReleased = ncArgs.ClickedNode;

            // A press away from the node, with dragging still off, reports no clicked node.
            Mouse(gGraph, "OnMouseDown", MouseButtons.Left, 300, 300);
            Assert.Null(nClicked);
            gGraph.NodeDragEnabled = true;
            // The press lands 5 pixels right of the node's centre (100, 100) and still picks it.
            Mouse(gGraph, "OnMouseDown", MouseButtons.Left, 105, 100);
            Assert.Same(nNode, nClicked);
            Mouse(gGraph, "OnMouseMove", MouseButtons.Left, 150, 160);
            Mouse(gGraph, "OnMouseUp", MouseButtons.Left, 170, 180);
            // The node ends at the release point, not the last move point. It is no longer held
            // fixed afterwards.
            Assert.Equal(new PointF(170, 180), new PointF((float)nNode.X, (float)nNode.Y));
            Assert.Same(nNode, nReleased);
            Assert.False(nNode.Fixed);

            // Only the left button drags, so a right press on the node does not pin it.
            Mouse(gGraph, "OnMouseDown", MouseButtons.Right, 170, 180);
            Mouse(gGraph, "OnMouseMove", MouseButtons.Right, 200, 200);
            Mouse(gGraph, "OnMouseUp", MouseButtons.Right, 200, 200);
            // A right-button move from (170, 180) to (200, 200) shifts both offsets from 0 by the
            // mouse distance.
            Assert.Equal(30, gGraph.HorizontalDrawingOffset);
            Assert.Equal(20, gGraph.VerticalDrawingOffset);
            Assert.False(nNode.Fixed);
        }

        [Fact]
        public void StressColoursAndLabelsEdges()
        {
            Graph gGraph = new Graph();
            gGraph.Size = new Size(300, 100);
            gGraph.BackColor = Color.Black;
            gGraph.ChangeColorOnStress = true;
            gGraph.ShowStress = true;
            // Twice the wanted length is stress 1: colour (255, 225, 225) and the label "10".
            gGraph.AddEdge(gGraph.AddNode("", false, 20, 50), gGraph.AddNode("", false, 220, 50), 100);
            Bitmap bmImage = new Bitmap(300, 100);
            gGraph.DrawToBitmap(bmImage, new Rectangle(0, 0, 300, 100));

            // (60, 50) lies on the edge line between x 20 and x 220.
            Assert.Equal(Color.FromArgb(255, 225, 225).ToArgb(), bmImage.GetPixel(60, 50).ToArgb());
            bool bLabelled = false;
            // The label is looked for just below the edge's middle at x 120.
            for (int iX = 120; iX < 140; iX++)
            {
                for (int iY = 52; iY < 66; iY++)
                {
                    bLabelled |= bmImage.GetPixel(iX, iY).ToArgb() != Color.Black.ToArgb();
                }
            }
            Assert.True(bLabelled);
        }

        [Fact]
        public void ZoomKeepsThePointUnderTheMouseAndRefusesZero()
        {
            Graph gGraph = new Graph();
            gGraph.HorizontalDrawingOffset = 30;
            gGraph.VerticalDrawingOffset = 20;
            gGraph.ZoomWithPlusAndMinus = true;
            // The move records (40, 30) as the point the zoom keeps fixed.
            Mouse(gGraph, "OnMouseMove", MouseButtons.None, 40, 30);

            // One wheel notch of 120 raises 100 percent to 110.
            Raise(gGraph, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 40, 30, 120));
            Assert.Equal(110, gGraph.ZoomPercentage, 6);
            // '-' scales by 0.95, so 110 becomes 104.5.
            Raise(gGraph, "OnKeyPress", new KeyPressEventArgs('-'));
            Assert.Equal(104.5, gGraph.ZoomPercentage, 6);
            gGraph.ZoomPercentage = 200;
            // The graph point under the mouse stays put. At 100 percent with offset 30 it is (40 -
            // 30) / 1 = 10. At 200 percent the offset becomes 20, and (40 - 20) / 2 = 10.
            // Vertically the offset goes from 20 to 10.
            Assert.Equal(10, (40 - gGraph.HorizontalDrawingOffset) / 2, 6);
            Assert.Equal(10, (30 - gGraph.VerticalDrawingOffset) / 2, 6);

            // Zero throws exactly Exception and leaves both the zoom and the offsets as they were.
            Assert.Throws<Exception>(() => gGraph.ZoomPercentage = 0);
            Assert.Equal(200, gGraph.ZoomPercentage);
            Assert.Equal(20, gGraph.HorizontalDrawingOffset, 6);
        }

        /// <summary>
        /// GetNode creates a node for an unknown ID and returns the same node on later calls. The
        /// node list stays sorted even when 5 is made before 3.
        /// </summary>
        [Fact]
        public void NodesStayOrderedByIdSoGetNodeFindsThem()
        {
            Graph gGraph = new Graph();
            Node nFirst = gGraph.GetNode(1);
            gGraph.GetNode(5);
            gGraph.GetNode(3);
            gGraph.GetNode(3);
            gGraph.GetNode(5);
            Assert.Same(nFirst, gGraph.GetNode(1));
            Node nFresh = gGraph.AddNode("fresh", false);
            // Both IDs already exist, so no node is added.
            gGraph.AddEdge(3, 5, 10);

            Assert.Equal(new double[] { 1, 3, 4, 5 }, gGraph.GetNodes().Select(nNode => nNode.ID));
            // With 1, 3 and 5 taken, the new node gets 4.
            Assert.Equal(4, nFresh.ID);
        }

        [Fact]
        public void ShapesJoinTheirOwnNodesWhereTheyAreDrawn()
        {
            Graph gGraph = new Graph();
            gGraph.AddNode("k1", false);
            // Deleting k2 leaves a gap in the IDs that the shape helpers must cope with.
            gGraph.DeleteNode(gGraph.AddNode("k2", false));
            gGraph.AddNode("k3", false);

            AssertShape(gGraph, () => gGraph.DrawLine(300, 0, 100, 0, 3), 2, nNode => nNode.Y == 0 && new[] { 100d, 200, 300 }.Contains(nNode.X), 100);
            // Three columns by two rows 50 apart: x is 10, 60 or 110 and y is 20 or 70. That gives
            // 2 × 2 horizontal plus 3 × 1 vertical, so 7 edges.
            AssertShape(gGraph, () => gGraph.DrawGrid(3, 2, 10, 20, 50), 7, nNode => new[] { 10d, 60, 110 }.Contains(nNode.X) && new[] { 20d, 70 }.Contains(nNode.Y), 50);
            // A hexagon's side equals its radius, so each node is 100 from the centre and each
            // edge 100 long; the 1.5 allows for rounding.
            AssertShape(gGraph, () => gGraph.DrawPoly(6, 100, 300, 100), 6, nNode => Math.Abs(Distance(nNode.X, nNode.Y, 300, 100) - 100) < 1.5, 100);
        }

        private static double Distance(double dX1, double dY1, double dX2, double dY2)
        {
            return Math.Sqrt((dX1 - dX2) * (dX1 - dX2) + (dY1 - dY2) * (dY1 - dY2));
        }

        /// <summary>
        /// Finds what the draw added by taking the nodes and edges that are new since before the
        /// call. Each new edge must join only new nodes, with a length within 2 of dLength.
        /// </summary>
        private static void AssertShape(Graph gGraph, Action aDraw, int iEdges, Func<Node, bool> fPlaced, double dLength)
        {
            Node[] arOldNodes = gGraph.GetNodes();
            Edge[] arOldEdges = gGraph.GetEdges();
            aDraw();
            Node[] arNodes = gGraph.GetNodes().Except(arOldNodes).ToArray();
            Edge[] arEdges = gGraph.GetEdges().Except(arOldEdges).ToArray();

            Assert.All(arNodes, nNode => Assert.True(fPlaced(nNode), nNode.X + ", " + nNode.Y));
            Assert.Equal(iEdges, arEdges.Length);
            Assert.All(arEdges, eEdge =>
            {
                Assert.Contains(eEdge.From, arNodes);
                Assert.Contains(eEdge.To, arNodes);
                Assert.InRange(Distance(eEdge.From.X, eEdge.From.Y, eEdge.To.X, eEdge.To.Y), dLength - 2, dLength + 2);
            });
        }

        [Fact]
        public void DrawToBitmapDrawsTheGraphOnBackColor()
        {
            Graph gGraph = new Graph();
            gGraph.BackColor = Color.Black;
            gGraph.HorizontalDrawingOffset = 7;
            Node nHello = gGraph.AddNode("hello", false, 20, 20);
            gGraph.AddEdge(nHello, gGraph.AddNode("world", false, 520, 320), 100).Color = Color.Yellow;

            Bitmap bmImage = gGraph.DrawToBitmap();

            // The offsets put the box of "hello" at (150, 150), so its centre lies at 150 plus half
            // its size, and the edge's middle (250, 150) further on.
            Size szHello = TextRenderer.MeasureText("hello", gGraph.Font);
            // The node box has a DarkBlue border with a SlateBlue inside.
            Assert.Equal(Color.DarkBlue.ToArgb(), bmImage.GetPixel(150, 150).ToArgb());
            Assert.Equal(Color.SlateBlue.ToArgb(), bmImage.GetPixel(151, 151).ToArgb());
            // The node centres (20, 20) and (520, 320) meet at (270, 170). Moved the same as the
            // box, that is (400, 300), plus half the text size.
            Assert.Equal(Color.Yellow.ToArgb(), bmImage.GetPixel(400 + szHello.Width / 2, 300 + szHello.Height / 2).ToArgb());
            // The far corner keeps BackColor.
            Assert.Equal(Color.Black.ToArgb(), bmImage.GetPixel(bmImage.Width - 1, bmImage.Height - 1).ToArgb());
            // The offset used for drawing the picture is restored afterwards.
            Assert.Equal(7, gGraph.HorizontalDrawingOffset);
        }
    }
}
