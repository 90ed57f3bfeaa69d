/*
 * Holds the state of one drawable node: a position as double X and Y, a caption, fill, border and
 * text colors, a free-form tag and several on/off flags. Every member is a plain get/set property
 * over a private field, so nothing here validates input or keeps the values consistent with each
 * other. The constructor sets the defaults a new node starts with.
 */
using System.Drawing;

namespace prireDex
{
    public class Node
    {
        /// <summary>
        /// Coordinates are stored as double rather than integer pixels. Any conversion for drawing
        /// has to happen in the code that reads them.
        /// </summary>
        double dX;
        double dY;
        /// <summary>
        /// Fixed and ManuallyFixed are two independent flags. Setting one never changes the other
        /// here.
        /// </summary>
        bool bFixed;
        string strText;
        bool bHighlighted;
        bool bManuallyFixed;
        bool bVisible;
        /// <summary>
        /// Holds any object the caller attaches to the node. It stays null until assigned.
        /// </summary>
        object oTag;
        Color cNodeColor;
        Color cBorderColor;
        Color cFontColor;
        /// <summary>
        /// The identifier is a double, and the constructor leaves it at 0. Unless callers assign
        /// it, every new node has the same ID.
        /// </summary>
        double dID;

        public object Tag
        {
            get
            {
                return oTag;
            } set
            {
                oTag = value;
            }
        }
        public Color TextColor
        {
            get
            {
                return cFontColor;
            } set
            {
                cFontColor = value;
            }
        }
        public bool Highlighted
        {
            get
            {
                return bHighlighted;
            } set
            {
                bHighlighted = value;
            }
        }
        public string Text
        {
            get
            {
                return strText;
            } set
            {
                strText = value;
            }
        }
        public bool Fixed
        {
            get
            {
                return bFixed;
            } set
            {
                bFixed = value;
            }
        }
        public bool ManuallyFixed
        {
            get
            {
                return bManuallyFixed;
            } set
            {
                bManuallyFixed = value;
            }
        }
        public double Y
        {
            get
            {
                return dY;
            } set
            {
                dY = value;
            }
        }
        public double X
        {
            get
            {
                return dX;
            } set
            {
                dX = value;
            }
        }
        public double ID
        {
            get
            {
                return dID;
            } set
            {
                dID = value;
            }
        }
        public bool Visible
        {
            get
            {
                return bVisible;
            } set
            {
                bVisible = value;
            }
        }
        public Color BorderColor
        {
            get
            {
                return cBorderColor;
            } set
            {
                cBorderColor = value;
            }
        }
        public Color NodeColor
        {
            get
            {
                return cNodeColor;
            } set
            {
                cNodeColor = value;
            }
        }
        /// <summary>
        /// A new node starts visible, not fixed, not highlighted, with empty text, a SlateBlue
        /// fill, a DarkBlue border and black text. X, Y and ID keep their default of 0, and Tag
        /// stays null.
        /// </summary>
        public Node()
        {
            bVisible = true;
            bFixed = false;
            bManuallyFixed = false;
            strText = "";
            cNodeColor = Color.SlateBlue;
            cBorderColor = Color.DarkBlue;
            cFontColor = Color.Black;
        }
    }
}
