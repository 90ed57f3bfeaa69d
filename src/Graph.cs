/*
 * A Windows Forms control that keeps a graph of nodes and edges, paints them scaled by a zoom
 * percentage and shifted by pan offsets, and lets the user drag nodes, pan with the right button
 * and zoom with the wheel or the + and - keys. Nodes live in a list kept sorted by ID, so lookups
 * and new IDs use binary search with NodeComparer, and list changes are wrapped in a mutex. Model
 * coordinates become screen coordinates as model * zoom / 100 + offset, and mouse handlers invert
 * that mapping. DrawToBitmap reuses the paint routine on a bitmap while the control itself shows a
 * progress text. NodeClickedEventArgs passes the node picked on mouse down to subscribers.
 */
namespace prireDex
{
	
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Collections;
	using System.Collections.Generic;
	using System.Runtime.CompilerServices;
	using System.Windows.Forms;
	using System.Threading;
	
	public class Graph : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Sorted by ascending ID at all times. Each insert goes to the slot given by the
		/// complement of a failed BinarySearch.
		/// </summary>
		private System.Collections.Generic.List<Node> alNodes;
		private System.Collections.Generic.List<Edge> alEdges;
		
		private Random rmRandomizer;
		/// <summary>
		/// Node nearest the cursor at the last mouse down, or null when none was close enough. It
		/// stays set until a left button mouse up clears it.
		/// </summary>
		private Node nPicked;
		/// <summary>
		/// Taken around list inserts and removals. A Mutex may be re-entered by the thread that
		/// owns it, which the nested calls in GetNode and DrawToBitmap need.
		/// </summary>
		private Mutex mxNodeProtector;
		private NodeComparer nNodeComparer;
		
		private double dVerticalDrawingOffset;
		private double dHorizentalDrawingOffset;
		
		private System.ComponentModel.IContainer components;
		
		private bool bBoundToControlSize ;
		public bool BoundToControlSize
		{
			set
			{
				this.bBoundToControlSize = value;
			}
			get
			{
				return this.bBoundToControlSize;
			}
		}
		
		private bool bZoomWithPlusAndMinus ;
		public bool ZoomWithPlusAndMinus
		{
			set
			{
				this.bZoomWithPlusAndMinus = value;
			}
			get
			{
				return this.bZoomWithPlusAndMinus;
			}
		}
		
		public bool ShowStress
		{
			set
			{
				this.bStress = value;
			}
			get
			{
				return this.bStress;
			}
		}
		
		public bool ChangeColorOnStress
		{
			set
			{
				this.bChangeCollorOnStress = value;
			}
			get
			{
				return this.bChangeCollorOnStress;
			}
		}
		
		private bool bZoomWithMouseWheel;
		public bool ZoomWithMouseWheel
		{
			set
			{
				this.bZoomWithMouseWheel = value;
			}
			get
			{
				return this.bZoomWithMouseWheel;
			}
		}
		
		
		/// <summary>
		/// Percentage, so 100 draws model units one to one and 200 doubles them. Divided by 100 at
		/// every use.
		/// </summary>
		private double dZoomPercentage;
		public double ZoomPercentage
		{
			set
			{
				// Zero or a negative value would break the divisions by the zoom factor used in
				// every mapping, so the setter throws instead.
				if (value > 0)
				{
					double dDiff = dZoomPercentage - value;
					// Both divisions use the old factor, so the graph point under the last mouse
					// position stays in place. Example: offset 0, last mouse X 100, zoom 100 set to
					// 200 gives dDiff -100, and the horizontal offset becomes 0 - (-1 * (0 - 100)) = -100.
					this.dVerticalDrawingOffset -= dDiff / 100 * (this.dVerticalDrawingOffset / (dZoomPercentage / 100) - (this.iMouseY / (dZoomPercentage / 100)));
					this.dHorizentalDrawingOffset  -= dDiff / 100 * (this.dHorizentalDrawingOffset / (dZoomPercentage / 100) - (this.iMouseX / (dZoomPercentage / 100)));
					dZoomPercentage = value;
					this.CallRefresh();
				}
				else
				{
					throw new Exception("Value out of range. Zoom percentage must be greater than 0."); 
				}
			}
			get
			{
				return this.dZoomPercentage;
			}
		}
		
		private bool bScrollWithRightMouseButton;
		public bool ScrollWithRightMouseButton
		{
			set
			{
				this.bScrollWithRightMouseButton = value;
			}
			get
			{
				return this.bScrollWithRightMouseButton;
			}
		}
		/// <summary>
		/// Last mouse position in client pixels, recorded on mouse down and move. Right-button
		/// panning uses it as the previous point, and the zoom setter uses it as the anchor.
		/// </summary>
		private int iMouseX;
		private int iMouseY;
		
		/// <summary>
		/// True only while DrawToBitmap runs. Paint then shows the status text, and the mouse wheel
		/// does not zoom.
		/// </summary>
		private bool bDrawingToImage;
		private int iEdgesDrawnToImage;
		private int iNodesDrawnToImage;
		
		/// <summary>
		/// represents the offset to move the drawing horizentaly
		/// </summary>
		public double HorizontalDrawingOffset
		{
			set
			{
				this.dHorizentalDrawingOffset = value;
			}
			get
			{
				return this.dHorizentalDrawingOffset;
			}
		}
		
		/// <summary>
		/// represetns the offset to move the drawing vericaly
		/// </summary>
		public double VerticalDrawingOffset
		{
			set
			{
				this.dVerticalDrawingOffset = value;
			}
			get
			{
				return this.dVerticalDrawingOffset;
			}
		}
		
		private NodeClickedEventHandler nceMouseDownEventHandler;
		public event NodeClickedEventHandler OnNodeMouseDown
		{
			// Synchronized makes add and remove lock on the instance, so concurrent subscriptions
			// don't lose a handler.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				nceMouseDownEventHandler += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				nceMouseDownEventHandler -= value;
			}
		}
		
		private NodeClickedEventHandler nceMouseUpEventHandler;
		public event NodeClickedEventHandler OnNodeMouseUp
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				nceMouseUpEventHandler += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				nceMouseUpEventHandler -= value;
			}
		}
		
		public delegate void NodeClickedEventHandler(object sender, NodeClickedEventArgs args);
		
		
		public bool NodeDragEnabled
		{
			set
			{
				this.bDragEnabled = value;
			}
			get
			{
				return this.bDragEnabled;
			}
		}
		
		private bool bStress;
		/// <summary>
		/// The node's Fixed value from before a left-button drag, put back on mouse up.
		/// </summary>
		private bool bTempFixed;
		
		private bool bDragEnabled;
		private bool bChangeCollorOnStress;
		
		public Graph()
		{
			// Hooks up the mouse and key handlers, turns on double buffering and sets the
			// autoscale mode.
			InitializeComponent();
			
			alNodes = new List<Node>();
			alEdges = new List<Edge>();
			
			rmRandomizer = new System.Random();
			mxNodeProtector = new Mutex();
			nNodeComparer = new NodeComparer();
			
			// Opaque stops the background erase, and AllPaintingInWmPaint with UserPaint leaves
			// all drawing to the Paint handler. ResizeRedraw repaints after any size change.
			this.SetStyle(ControlStyles.UserPaint
			              |ControlStyles.Opaque 
			              |ControlStyles.ResizeRedraw 
			              |ControlStyles.AllPaintingInWmPaint, true);
			
			this.dHorizentalDrawingOffset = 0;
			this.dVerticalDrawingOffset = 0;
			this.bScrollWithRightMouseButton = true;
			
			this.dZoomPercentage = 100;
			
			this.Paint += new PaintEventHandler(this.GraphControlGUI_Paint);
			
			// Defaults: wheel zoom and right-button panning are on, at zoom 100 with zero offsets.
			// Dragging, key zoom and stress display start off.
			bZoomWithMouseWheel = true;
			this.bBoundToControlSize = false;
		}
		
		/// <summary>
		/// returns the node with the indicated id and if the node with that id dosnt exist
		/// the node will be created and returned.
		/// The id must be a positive double value
		/// </summary>
		public Node GetNode(double dID)
		{
			Node nNode = new Node();
			nNode.ID = dID;
			// Every add keeps alNodes ordered by ID under NodeComparer, which BinarySearch here
			// and in GetFreeID relies on.
			int iIndex = this.alNodes.BinarySearch(nNode, this.nNodeComparer);
			
			if (iIndex < 0)
			{
				// The created node gets a random position, empty text and is not fixed. It is then
				// given the requested ID and moved to that ID's place in alNodes.
				nNode = this.AddNode("", false);
				// Removing the node puts the list back as it was when iIndex was computed, so
				// ~iIndex is still the correct slot for the requested ID.
				mxNodeProtector.WaitOne();
				this.alNodes.Remove(nNode);
				nNode.ID = dID;
				this.alNodes.Insert(~iIndex, nNode);
				mxNodeProtector.ReleaseMutex();
			}
			else
			{
				nNode = alNodes[iIndex];
			}
			
			return nNode;
		}
		
		public Node AddNode(string strText, bool bFixed)
		{
			Node nNode = new Node();
			// The random position lies within the control's current size. Next needs an upper
			// bound of at least 1, so a control with zero width or height puts the node at 0.
			nNode.X = this.rmRandomizer.Next(0, this.Width < 1 ? 1 : this.Width);
			nNode.Y = this.rmRandomizer.Next(0, this.Height < 1 ? 1 : this.Height);
			
			nNode.ManuallyFixed = bFixed;
			// GetFreeID returns an ID not in the list, so the BinarySearch below is negative and
			// its complement is the insertion index.
			nNode.ID = this.GetFreeID();
			nNode.Text = strText;
			
			mxNodeProtector.WaitOne();
			this.alNodes.Insert(~this.alNodes.BinarySearch(nNode, this.nNodeComparer), nNode);
			mxNodeProtector.ReleaseMutex();
			
			this.CallRefresh();
			
			return nNode;
		}
		
		public void AddNode(Node nNode)
		{
			// The caller's node gets its ID replaced by a free one, so any ID set beforehand is
			// lost.
			nNode.ID = this.GetFreeID();
			mxNodeProtector.WaitOne();
			this.alNodes.Insert(~this.alNodes.BinarySearch(nNode, this.nNodeComparer), nNode);
			mxNodeProtector.ReleaseMutex();
			
			this.CallRefresh();
		}
		
		/// <summary>
		/// Like the random overload, but the node goes at the given model coordinates, not the
		/// screen.
		/// </summary>
		public Node AddNode(string strText, bool bFixed, int iX, int iY)
		{
			Node nNode = new Node();
			nNode.X = iX;
			nNode.Y = iY;
			
			nNode.ManuallyFixed = bFixed;
			nNode.ID = this.GetFreeID();
			nNode.Text = strText;
			
			mxNodeProtector.WaitOne();
			this.alNodes.Insert(~this.alNodes.BinarySearch(nNode, this.nNodeComparer), nNode);
			mxNodeProtector.ReleaseMutex();
			
			this.CallRefresh();
			
			return nNode;
		}
		
		public Edge AddEdge(double dFromID, double dToID, int iLength)
		{
			// GetNode creates any missing endpoint, so asking for an unknown ID adds a node with
			// random position and empty text.
			return this.AddEdge(this.GetNode(dFromID), this.GetNode(dToID), iLength);
		}
		
		public Edge AddEdge(Node nNodeFrom, Node nNodeTo, int iLength)
		{
			// No check is made for an existing edge between the same nodes, so repeated calls add
			// parallel edges.
			if (alNodes.Contains(nNodeFrom) && alNodes.Contains(nNodeTo))
			{
				Edge eNewEdge = new Edge(nNodeFrom, nNodeTo);
				eNewEdge.Length = iLength;
				
				mxNodeProtector.WaitOne();
				this.alEdges.Add(eNewEdge);
				mxNodeProtector.ReleaseMutex();
				
				this.CallRefresh();
				
				return eNewEdge;
			}
			else
			{
				throw new ArgumentException("The specified nodes don't exist in the internal nodelists of the graph control");
			}
		}
		
		/// <summary>
		/// Starts at the node count and steps up by one until the ID is unused. Example: IDs 0, 3,
		/// 4 with count 3 try 3, then 4, and return 5. IDs 0, 1, 5 return 3 at once.
		/// </summary>
		private double GetFreeID()
		{
			Node nNode = new Node();
			nNode.ID = this.alNodes.Count;
			
			while (this.alNodes.BinarySearch(nNode, this.nNodeComparer) >= 0)
			{
				nNode.ID = nNode.ID + 1;
			}
			
			return nNode.ID;
		}
		
		private delegate void dCallRefresh();
		
		/// <summary>
		/// Control.Refresh invalidates and repaints at once, so the Paint handler runs before this
		/// returns.
		/// </summary>
		public void CallRefresh()
		{
			this.Refresh();
		}
		
		/// <summary>
		/// Renders the whole graph at the current zoom into a bitmap that fits every node plus its
		/// text. It reuses Update with offsets that move the smallest coordinates into view.
		/// </summary>
		public Bitmap DrawToBitmap()
		{
			
			Image bmGraphImage;
			double dmaxX = double.MinValue;
			double dmaxY = double.MinValue;
			double dminX = double.MaxValue;
			double dminY = double.MaxValue;
			
			double oldOX = this.dHorizentalDrawingOffset;
			double oldOY = this.dVerticalDrawingOffset;
			
			double zoom = this.dZoomPercentage / 100;
			
			try
			{
				this.bDrawingToImage = true;
				mxNodeProtector.WaitOne();
				
				for (int i = 0; i < this.alNodes.Count; i++)
				{
					double dX, dY;
					// Half the text size is the box's extent on each side of the node's centre, as
					// PaintNode draws it.
					Size sTextSize = TextRenderer.MeasureText(this.alNodes[i].Text, this.Font);
					dX = sTextSize.Width / 2;
					dY = sTextSize.Height / 2;
					
					if ((this.alNodes[i].X + dX) * zoom > dmaxX)
					{
						dmaxX = (this.alNodes[i].X + dX) * zoom;
					}
					if ((this.alNodes[i].Y + dY) * zoom > dmaxY)
					{
						dmaxY = (this.alNodes[i].Y + dY) * zoom;
					}
					if ((this.alNodes[i].X - dX) * zoom < dminX)
					{
						dminX = (this.alNodes[i].X - dX) * zoom;
					}
					if ((this.alNodes[i].Y - dY) * zoom < dminY)
					{
						dminY = (this.alNodes[i].Y - dY) * zoom;
					}
				}
				
				// Example with zoom 1, nodes at X 0 and 300, text 40 wide: the bounds are -20 and
				// 320, which become -120 and 420 after the margin. That gives a bitmap 540 wide
				// with horizontal offset 170.
				dmaxX += 100;
				dmaxY += 100;
				dminX -= 100;
				dminY -= 100;
				
				this.dHorizentalDrawingOffset = (dminX * -1) + 50;
				this.dVerticalDrawingOffset = (dminY * -1) + 50;
				
				// Bitmaps over 10000 pixels on either side are refused, and the finally block
				// restores the offsets.
				if (dmaxX - dminX > 10000 || dmaxY - dminY > 10000)
				{
					throw new System.ArgumentOutOfRangeException("The area to draw is too large. Please zoom away and retry.");
				}
				
				bmGraphImage = new System.Drawing.Bitmap((int)(dmaxX - dminX), (int)(dmaxY - dminY));
				
				using (Graphics gfxImage = Graphics.FromImage(bmGraphImage))
				{
					// Passing false draws the graph itself. Each edge and node drawn also
					// refreshes the control, and its Paint sees bDrawingToImage and shows the
					// progress counters.
					this.Update(gfxImage, false);
				}
			}
			finally
			{
				// Runs on success and on the size exception alike, so the control's view and the
				// mutex end as they were.
				this.dHorizentalDrawingOffset = oldOX;
				this.dVerticalDrawingOffset = oldOY;
				
				mxNodeProtector.ReleaseMutex();
				this.bDrawingToImage = false;
			}
			return (Bitmap)bmGraphImage;
		}
		
		public string[] GetNodeNames()
		{
			// Names follow the node list, so they come in ascending ID order.
			string[] strNames = new string[this.alNodes.Count];
			for (int i = 0; i < this.alNodes.Count; i++)
			{
				strNames[i] = this.alNodes[i].Text;
			}
			return strNames;
		}
		
		/// <summary>
		/// Draws a box centred on the node's screen position. It is sized to the node's text, or 2
		/// by 2 pixels when the text is empty. Highlighted nodes get a red border instead of their
		/// BorderColor.
		/// </summary>
		private void PaintNode(Node nNode, Graphics gfxGraphics)
		{
			Color colColor = nNode.NodeColor;
			
			Color colBorder = System.Drawing.Color.Black;
			
			if (nNode.Highlighted)
			{
				colBorder = System.Drawing.Color.Red;
			}
			else
			{
				colBorder = nNode.BorderColor;
			}
			
			
			if (nNode.Text != "")
			{
				Size szSize = TextRenderer.MeasureText(nNode.Text, this.Font);
				
				gfxGraphics.FillRectangle((new System.Drawing.Pen(colColor)).Brush, new System.Drawing.Rectangle(new Point((int)(nNode.X * (dZoomPercentage / 100) - szSize.Width / 2 + dHorizentalDrawingOffset), (int)(nNode.Y * (dZoomPercentage / 100) - szSize.Height / 2 + dVerticalDrawingOffset)), szSize));
				gfxGraphics.DrawRectangle(new System.Drawing.Pen(colBorder), new System.Drawing.Rectangle(new Point((int)(nNode.X * (dZoomPercentage / 100) - szSize.Width / 2 + dHorizentalDrawingOffset), (int)(nNode.Y * (dZoomPercentage / 100) - szSize.Height / 2 + dVerticalDrawingOffset)), szSize));
				
				// The text starts 3 pixels right of the box's left edge.
				TextRenderer.DrawText(gfxGraphics, nNode.Text, this.Font, new Point((int)(nNode.X * (dZoomPercentage / 100) - szSize.Width / 2 + dHorizentalDrawingOffset) + 3,(int)(nNode.Y * (dZoomPercentage / 100) - szSize.Height / 2 + dVerticalDrawingOffset)), nNode.TextColor);
			}
			else
			{
				Size szSize = new Size(2, 2);
				
				gfxGraphics.FillRectangle((new System.Drawing.Pen(colColor)).Brush, new System.Drawing.Rectangle(new Point((int)(nNode.X * (dZoomPercentage / 100) - szSize.Width / 2 + dHorizentalDrawingOffset), (int)(nNode.Y * (dZoomPercentage / 100) - szSize.Height / 2 + dVerticalDrawingOffset)), szSize));
				gfxGraphics.DrawRectangle(new System.Drawing.Pen(colBorder), new System.Drawing.Rectangle(new Point((int)(nNode.X * (dZoomPercentage / 100) - szSize.Width / 2 + dHorizentalDrawingOffset), (int)(nNode.Y * (dZoomPercentage / 100) - szSize.Height / 2 + dVerticalDrawingOffset)), szSize));
			}
		}
		
		/// <summary>
		/// Draws either the graph or, when bShowStatus is true, only the progress text of a running
		/// DrawToBitmap.
		/// </summary>
		private void Update(Graphics gfxGraphics, bool bShowStatus)
		{
			// With ControlStyles.Opaque the system paints no background, so every pass fills its
			// whole surface here first.
			gfxGraphics.Clear(this.BackColor);
			
			if (!bShowStatus)
			{
				int i = 0;
				iEdgesDrawnToImage = 0;
				iNodesDrawnToImage = 0;
				// Edges are drawn before nodes, so node boxes cover the line ends at their
				// centres.
				while (i < this.alEdges.Count)
				{
					Edge eEdge = this.alEdges[i];
					
					Color ecColor;
					
					if (this.bChangeCollorOnStress)
					{
						// Stress is scaled by 30 and clamped to 0..255, then subtracted from the
						// green and blue channels. Example: length 100 stretched to 150 gives
						// stress 0.5, dS 15 and colour (255, 240, 240). Stress 8.5 or more gives
						// pure red.
						double dS = this.CalculateStress(eEdge) * 30;
						
						if (dS > 255 || double.IsInfinity(dS) || double.IsNaN(dS))
						{
							dS = 255;
						}
						if (dS < 0)
						{
							dS = 0;
						}
						
						ecColor = Color.FromArgb(255, 255 - (int)dS, 255 - (int)dS);
					}
					else
					{
						ecColor = eEdge.Color;
					}
					gfxGraphics.DrawLine(new System.Drawing.Pen(ecColor), new Point((int)(eEdge.From.X * (dZoomPercentage / 100) + this.dHorizentalDrawingOffset), (int)(eEdge.From.Y * (dZoomPercentage / 100) + this.dVerticalDrawingOffset)), new Point((int)(eEdge.To.X * (dZoomPercentage / 100) + this.dHorizentalDrawingOffset), (int)(eEdge.To.Y * (dZoomPercentage / 100) + this.dVerticalDrawingOffset)));
					
					// The label sits at the midpoint of the edge's screen segment. It shows the
					// stress times 10 when ShowStress is on, otherwise the edge's own text.
					if (this.bStress)
					{
						double dS = this.CalculateStress(eEdge) * 30;
						
						if (dS > 255 || double.IsInfinity(dS) || double.IsNaN(dS))
						{
							dS = 255;
						}
						if (dS < 0)
						{
							dS = 0;
						}
						
						Color ecColor2 = Color.FromArgb(255, 255 - (int)dS, 255 - (int)dS);
						
						string strStress = (CalculateStress(eEdge) * 10).ToString(".");
						
						TextRenderer.DrawText(gfxGraphics, strStress, this.Font, new Point((int)(eEdge.From.X * (dZoomPercentage / 100) + ((eEdge.To.X * (dZoomPercentage / 100) - eEdge.From.X * (dZoomPercentage / 100)) / 2)+ dHorizentalDrawingOffset), (int)(eEdge.From.Y * (dZoomPercentage / 100) + ((eEdge.To.Y * (dZoomPercentage / 100) - eEdge.From.Y * (dZoomPercentage / 100)) / 2) + dVerticalDrawingOffset)), ecColor2);
					}
					else
					{
						TextRenderer.DrawText(gfxGraphics, eEdge.Text, this.Font, new Point((int)(eEdge.From.X * (dZoomPercentage / 100) + ((eEdge.To.X * (dZoomPercentage / 100) - eEdge.From.X * (dZoomPercentage / 100)) / 2)+ dHorizentalDrawingOffset), (int)(eEdge.From.Y * (dZoomPercentage / 100) + ((eEdge.To.Y * (dZoomPercentage / 100) - eEdge.From.Y * (dZoomPercentage / 100)) / 2) + dVerticalDrawingOffset)), eEdge.TextColor);
					}
					
					i++;
					// Counted only while drawing to an image. The refresh repaints the control
					// with the updated counts.
					if (bDrawingToImage)
					{
						this.iEdgesDrawnToImage++;
						CallRefresh();
					}
				}
				foreach (Node nNode in alNodes)
				{
					this.PaintNode(nNode, gfxGraphics);
					if (bDrawingToImage)
					{
						this.iNodesDrawnToImage++;
						CallRefresh();
					}
				}
			}
			else
			{
				string strStatus = "Drawing to image. Please stand by...\n(Click here to cancel)\n\nEdges drawn: " + iEdgesDrawnToImage.ToString() + "/" + this.alEdges.Count + "\nNodes drawn: " + iNodesDrawnToImage.ToString() + "/" + this.alNodes.Count;
				gfxGraphics.DrawString(strStatus, this.Font, new System.Drawing.Pen(this.ForeColor).Brush, (this.Width - gfxGraphics.MeasureString(strStatus, this.Font).Width) / 2, this.Height / 2);
			}
		}
		
		/// <summary>
		/// Inverse of the paint mapping: model = (screen - offset) / (zoom / 100). Example: zoom
		/// 200, offset 10, screen X 20 gives model X 5.
		/// </summary>
		public Point GetPointCoordinates(Point pScreenCoordinates)
		{
			return new Point((int)((pScreenCoordinates.X / (this.dZoomPercentage / 100)) - (this.dHorizentalDrawingOffset / (this.dZoomPercentage / 100))), (int)((pScreenCoordinates.Y / (this.dZoomPercentage / 100)) - (this.dVerticalDrawingOffset / (this.dZoomPercentage / 100))));
		}
		
		private void GraphControlGUI_MouseDown(object sender, MouseEventArgs e)
		{
			// Finds the node whose model position is nearest the click by squared distance. Ties
			// go to the node earlier in ID order.
			double dMin = double.MaxValue;
			double dDistance;
			
			foreach (Node nNode in this.alNodes)
			{
				dDistance = Math.Pow(nNode.X - (e.X / (dZoomPercentage / 100)) + (dHorizentalDrawingOffset / (dZoomPercentage / 100)), 2) +
					Math.Pow(nNode.Y - (e.Y / (dZoomPercentage / 100)) + (dVerticalDrawingOffset / (dZoomPercentage / 100)), 2);
				
				if (dDistance < dMin)
				{
					this.nPicked = nNode;
					dMin = dDistance;
				}
			}
			
			// The pick radius is in model units squared. It is 500 at zoom 100 or more, about 22
			// units, and grows as zoom falls. At zoom 50 the limit is 1000, about 32 units.
			if (dMin > 500 * Math.Max(1, 100 / dZoomPercentage))
			{
				this.nPicked = null;
			}
			
			if (nPicked != null && bDragEnabled && e.Button == MouseButtons.Left)
			{
				// The node is fixed while dragged with the left button. Its previous Fixed flag is
				// kept in bTempFixed and restored on left mouse up.
				this.bTempFixed = this.nPicked.Fixed;
				this.nPicked.Fixed = true;
				// The node is moved so its centre is under the cursor.
				this.nPicked.X = e.X / (dZoomPercentage / 100) -  dHorizentalDrawingOffset/ (dZoomPercentage / 100);
				this.nPicked.Y = e.Y / (dZoomPercentage / 100) - dVerticalDrawingOffset / (dZoomPercentage / 100);
				this.CallRefresh();
			}
			
			// Subscribers get the picked node, which is null when no node was close enough, for
			// any button.
			if (nceMouseDownEventHandler != null)
			{
				nceMouseDownEventHandler(this, new NodeClickedEventArgs(e.Button, e.Clicks, e.X, e.Y, e.Delta, this.nPicked));
			}
			
			this.iMouseX = e.X;
			this.iMouseY = e.Y;
		}
		
		private void GraphControlGUI_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{			
			// Raised before nPicked is cleared, so subscribers still see the node picked on mouse
			// down.
			if (nceMouseUpEventHandler != null)
			{
				nceMouseUpEventHandler(this, new NodeClickedEventArgs(e.Button, e.Clicks, e.X, e.Y, e.Delta, this.nPicked));
			}
			
			// The pick is cleared only on left button up. After another button it stays until the
			// next mouse down.
			if (e.Button == MouseButtons.Left && nPicked != null)
			{
				if (bDragEnabled)
				{
					this.nPicked.X = e.X / (dZoomPercentage / 100) -  dHorizentalDrawingOffset/ (dZoomPercentage / 100);
					this.nPicked.Y = e.Y / (dZoomPercentage / 100) - dVerticalDrawingOffset / (dZoomPercentage / 100);
					this.nPicked.Fixed = this.bTempFixed;
				}
				this.nPicked = null;
				this.CallRefresh();
			}
		}
		
		private void GraphControlGUI_MouseMove(object sender, MouseEventArgs e)
		{
			
			if (nPicked != null && bDragEnabled && e.Button == MouseButtons.Left)
			{
				this.nPicked.X = e.X / (dZoomPercentage / 100) -  dHorizentalDrawingOffset/ (dZoomPercentage / 100);
				this.nPicked.Y = e.Y / (dZoomPercentage / 100) - dVerticalDrawingOffset / (dZoomPercentage / 100);
				this.CallRefresh();
			}
			
			// Panning moves the offsets by the cursor's movement in pixels, whatever the zoom.
			// Example: last X 100, now X 110 raises the horizontal offset by 10.
			if (bScrollWithRightMouseButton && e.Button == MouseButtons.Right)
			{
				this.dHorizentalDrawingOffset -= (iMouseX - e.X);
				this.dVerticalDrawingOffset -= (iMouseY - e.Y);
				this.CallRefresh();
			}
			
			// Stored after panning so the next move measures from this point.
			this.iMouseX = e.X;
			this.iMouseY = e.Y;
		}
		
		/// <summary>
		/// Removes every edge touching a node with this ID, then the last node with that ID. If no
		/// node matches, nothing else changes and no exception is thrown.
		/// </summary>
		public void DeleteNode(double dNodeID)
		{
			System.Collections.ArrayList delList = new System.Collections.ArrayList();
			
			Node delNode = null;
			foreach (Edge eEdge in this.alEdges)
			{
				if (eEdge.To.ID == dNodeID || eEdge.From.ID == dNodeID)
				{
					delList.Add(eEdge);
				}
			}
			// Removal happens in a second loop because a List can't be changed while foreach
			// enumerates it.
			foreach (Edge eEdge in delList)
			{
				alEdges.Remove(eEdge);
			}
			foreach (Node nNode in this.alNodes)
			{
				if (nNode.ID == dNodeID)
				{
					delNode = nNode;
				}
			}
			if (delNode != null)
			{
				mxNodeProtector.WaitOne();
				this.alNodes.Remove(delNode);
				mxNodeProtector.ReleaseMutex();
				this.CallRefresh();
			}
		}
		
		/// <summary>
		/// Unlike the ID overload, throws ArgumentException when the node isn't in the list.
		/// </summary>
		public void DeleteNode(Node nNode)
		{
			if (this.alNodes.Contains(nNode))
			{
				Edge eEdge;
				for (int i = 0; i < this.alEdges.Count; i++)
				{
					eEdge = this.alEdges[i];
					if (eEdge.To == nNode || eEdge.From == nNode)
					{
						mxNodeProtector.WaitOne();
						this.alEdges.RemoveAt(i);
						mxNodeProtector.ReleaseMutex();
						// Stepping back after RemoveAt means the edge that moved into slot i is
						// checked too.
						i--;
					}
				}
				mxNodeProtector.WaitOne();
				this.alNodes.Remove(nNode);
				mxNodeProtector.ReleaseMutex();
				this.CallRefresh();
			}
			else
			{
				throw new ArgumentException("The specified node dosn't exist in the internal nodelists of the graph control");
			}
		}
		
		/// <summary>
		/// Removes every edge between the two nodes in either direction, including parallel ones.
		/// If none exists, it just repaints.
		/// </summary>
		public void DeleteEdge(Node nFrom, Node nTo)
		{
			if (this.alNodes.Contains(nFrom) && this.alNodes.Contains(nTo))
			{
				for (int i = 0; i < this.alEdges.Count; i++)
				{
					Edge eTmp = this.alEdges[i];
					if ((eTmp.To == nTo && eTmp.From == nFrom) || (eTmp.From == nTo && eTmp.To == nFrom))
					{
						mxNodeProtector.WaitOne();
						this.alEdges.RemoveAt(i);
						mxNodeProtector.ReleaseMutex();
						i--;
					}
				}
				this.CallRefresh();
			}
			else
			{
				throw new ArgumentException("The specified nodes don't exist in the internal nodelists of the graph control");
			}
		}
		
		/// <summary>
		/// Returns all edges joining the two nodes in either direction, or an empty array when none
		/// exist. Throws if either node is missing.
		/// </summary>
		public Edge[] GetEdge(Node nFrom, Node nTo)
		{
			List<Edge> liEdges = new List<Edge>();
			if (this.alNodes.Contains(nFrom) && this.alNodes.Contains(nTo))
			{
				for (int i = 0; i < this.alEdges.Count; i++)
				{
					Edge eTmp = alEdges[i];
					if ((eTmp.To == nTo && eTmp.From == nFrom) || (eTmp.From == nTo && eTmp.To == nFrom))
					{
						liEdges.Add(eTmp);
					}
				}
				return liEdges.ToArray();
			}
			else
			{
				throw new ArgumentException("The specified nodes don't exist in the internal nodelists of the graph control");
			}
		}
		
		public void DeleteEdge(Edge eEdge)
		{
			if (this.alEdges.Contains(eEdge))
			{
				mxNodeProtector.WaitOne();
				alEdges.Remove(eEdge);
				mxNodeProtector.ReleaseMutex();
				
				this.CallRefresh();
			}
			else
			{
				throw new ArgumentException("The specified edge dosn't exist in the internal edgelists of the graph control");
			}
		}
		
		/// <summary>
		/// Adds iWidth by iHeight new nodes in row-major order, spaced iEdgeLength apart from (iX,
		/// iY), and joins right and lower neighbours.
		/// </summary>
		public void DrawGrid(int iWidth, int iHeight, int iX, int iY, int iEdgeLength)
		{
			List<Node> liNodes = new List<Node>();
			
			if (iWidth < 1 || iHeight < 1)
			{
				throw new ArgumentException("Specified values are out of range.");
			}
			
			for (int y = 0;  y < iHeight; y++)
			{
				for (int x = 0; x < iWidth; x++)
				{
					liNodes.Add(AddNode("", false, x * iEdgeLength + iX, y * iEdgeLength + iY));
				}
			}
			
			for (int y = 0;  y < iHeight; y++)
			{
				for (int x = 0; x < iWidth; x++)
				{
					if (x != iWidth - 1)
					{
						// Edges join the new nodes themselves, whatever IDs they got. Example with
						// iWidth 3: index y*3+x links to +1 on its right and to +3 below.
						AddEdge(liNodes[y * iWidth + x], liNodes[y * iWidth + x + 1], iEdgeLength);
					}
					if (y != iHeight - 1)
					{
						AddEdge(liNodes[y * iWidth + x], liNodes[(y + 1) * iWidth + x], iEdgeLength);
					}
				}
			}
		}
		
		/// <summary>
		/// Places iNodes new nodes evenly on a circle round (iX, iY) whose radius makes each side
		/// iEdgelength long, as for a regular polygon. Example: 6 nodes with side 50 give radius 50
		/// / (2 sin 30°) = 50.
		/// </summary>
		public void DrawPoly(int iNodes, int iEdgelength, int iX, int iY)
		{
			List<Node> liNodes = new List<Node>();
			double dOmega = 360d / iNodes;
			int iPosX;
			int iPosY;
			double dRadius = Math.Abs(iEdgelength / (2 * Math.Sin(180d / iNodes * 0.017453292519943295)));
			
			if (iNodes < 1)
			{
				throw new ArgumentException("Specified values are out of range.");
			}
			if (dRadius == 0)
			{
				throw new ArgumentException("Specified values are out of range. Radius would be 0.");
			}
			if (double.IsInfinity(dRadius))
			{
				throw new ArgumentException("Specified values are out of range. Radius would be near infinity.");
			}
			if (dOmega == 0)
			{
				throw new ArgumentException("Specified values are out of range. Distance between nodes would be 0.");
			}
			
			for (int i = 0; i < iNodes; i++)
			{
				iPosY = (int)(Math.Sin(i * dOmega * 0.017453292519943295) * dRadius);
				iPosX = (int)(Math.Cos(i * dOmega * 0.017453292519943295) * dRadius);
				liNodes.Add(AddNode("", false, iPosX + iX, iPosY + iY));
			}
			
			for (int i = 0; i < iNodes - 1; i++)
			{
				AddEdge(liNodes[i], liNodes[i + 1], iEdgelength);
			}
			// Two nodes already share the edge added in the loop above, so the edge that closes
			// the ring is only added for three or more.
			if (iNodes > 2)
			{
				AddEdge(liNodes[0], liNodes[iNodes - 1], iEdgelength);
			}
		}
		
		/// <summary>
		/// Adds iNodes new nodes evenly spaced from (iXFrom, iYFrom) to (iXTo, iYTo) and chains
		/// them in order. Example: from (0, 0) to (100, 0) with 5 nodes gives X 0, 25, 50, 75, 100
		/// and edges of length 25.
		/// </summary>
		public void DrawLine(int iXTo, int iYTo, int iXFrom, int iYFrom, int iNodes)
		{
			List<Node> liNodes = new List<Node>();
			double dMX = (double)(iXTo - iXFrom) / (iNodes - 1);
			double dMY = (double)(iYTo - iYFrom) / (iNodes - 1);
			double dLength = Math.Sqrt((iXTo - iXFrom) * (iXTo - iXFrom) + (iYTo - iYFrom) * (iYTo - iYFrom)) / (iNodes - 1);
			for (int i = 0; i < iNodes; i++)
			{
				liNodes.Add(AddNode("", false, (int)(iXFrom + dMX * (i)), (int)(iYFrom + dMY * (i))));
				if (i != 0)
				{
					AddEdge(liNodes[i - 1], liNodes[i], (int)dLength);
				}
			}
		}
		
		private void GraphControlGUI_Paint(object sender, PaintEventArgs e)
		{
			this.Update(e.Graphics, this.bDrawingToImage);
		}
		
		/// <summary>
		/// Relative deviation of the edge's model length from its target Length: 0 when exact, 0.5
		/// at 1.5 or 0.5 times the target.
		/// </summary>
		private double CalculateStress(Edge eEdge)
		{
			return Math.Abs(Math.Sqrt((eEdge.From.X - eEdge.To.X) * (eEdge.From.X - eEdge.To.X) + (eEdge.From.Y - eEdge.To.Y) * (eEdge.From.Y - eEdge.To.Y)) / eEdge.Length - 1d);
		}
		
		/// <summary>
		/// Both lists are cleared under one mutex hold, so no paint sees edges without their nodes.
		/// </summary>
		public void ClearAll()
		{
			this.mxNodeProtector.WaitOne();
			this.alEdges.Clear();
			this.alNodes.Clear();
			this.mxNodeProtector.ReleaseMutex();
			
			this.Refresh();
		}
		
		/// <summary>
		/// Taking focus on mouse enter lets key presses and wheel events reach the control without
		/// a click.
		/// </summary>
		private void GraphControlGUI_MouseEnter(object sender, EventArgs e)
		{
			this.Focus();
		}
		
		protected override void OnMouseWheel(MouseEventArgs e)
		{
			// A wheel step of Delta 120 changes the zoom by a tenth of its current value. Example:
			// 100 becomes 110 going up, or 90 going down. The setter keeps the point under the
			// last mouse position in place.
			if (this.bDrawingToImage == false && this.bZoomWithMouseWheel == true)
			{
				// A step that would take the zoom to 1 or below sets it to exactly 1.
				if (this.dZoomPercentage + e.Delta * dZoomPercentage / 1200 > 1)
				{
					this.ZoomPercentage += e.Delta * dZoomPercentage / 1200;
					Math.Round(ZoomPercentage, 4);
				}
				else
				{
					this.ZoomPercentage = 1;
				}
			}
		}
		
		private void GraphControlGUI_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (bZoomWithPlusAndMinus)
			{
				// '+' adds 10% of the current zoom and '-' removes 5%. Any other key leaves dStep
				// at 0, so the setter keeps the offsets but still repaints.
				double dStep = 0;
				if (e.KeyChar == '+')
					dStep = 1;
				if (e.KeyChar == '-')
					dStep = -0.5;
				
				if (this.dZoomPercentage + dStep * dZoomPercentage / 10 > 1)
				{
					this.ZoomPercentage += dStep * dZoomPercentage / 10;
					Math.Round(ZoomPercentage, 4);
				}
				else
				{
					this.ZoomPercentage = 1;
				}
			}
		}
		
		/// <summary>
		/// Returns a new array, so callers can't change the lists. The Node and Edge objects inside
		/// are the control's own.
		/// </summary>
		public Edge[] GetEdges()
		{
			return alEdges.ToArray();
		}
		public Node[] GetNodes()
		{
			return alNodes.ToArray();
		}
		#region Component Designer generated code
		
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		
		/// <summary>
		/// Required method for Designer support.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// Graph
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.DoubleBuffered = true;
			this.Name = "Graph";
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.GraphControlGUI_MouseDown);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.GraphControlGUI_MouseMove);
			this.MouseEnter += new System.EventHandler(this.GraphControlGUI_MouseEnter);
			this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.GraphControlGUI_KeyPress);
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.GraphControlGUI_MouseUp);
			this.ResumeLayout(false);
			
		}
		#endregion
	}
	
	/// <summary>
	/// Mouse event data plus the node picked on mouse down. ClickedNode is null if the press was
	/// not near any node.
	/// </summary>
	public class NodeClickedEventArgs : System.Windows.Forms.MouseEventArgs
	{
		private Node nNode;
		
		public NodeClickedEventArgs(System.Windows.Forms.MouseButtons bButtons, int iClicks, int iX, int iY, int iDelta, Node nNode) : base(bButtons, iClicks, iX, iY, iDelta)
		{
			this.nNode = nNode;
		}
		
		public Node ClickedNode
		{
			get
			{
				return nNode;
			}
		}
	}
	/// <summary>
	/// Orders nodes by ID only. GetNode, GetFreeID and every insert search alNodes with it, so two
	/// nodes with equal IDs count as the same.
	/// </summary>
	public class NodeComparer : IComparer<Node>
	{
		public int Compare(Node x, Node y)
		{
			return x.ID.CompareTo(y.ID);
		}
	}
}
