/*
 * Holds a connection from one Node to another, together with its line and text colours, a label
 * and a Length value. The two endpoints are fixed at construction, while the other values can be
 * changed through properties.
 */
using System;
using System.Drawing;

namespace prireDex
{
    /// <summary>
    /// The Edge object that connects 2 Node objects.
    /// </summary>
    public class Edge
    {
        private Node nFrom, nTo;
        private String strText;
        private Color cTextColor, cColor;
        private Double dLength;

        public Color TextColor { get { return cTextColor; } set { cTextColor = value; } }
        public Color Color { get { return cColor; } set { cColor = value; } }
        public String Text { get { return strText; } set { strText = value; } }
        public Double Length { get { return dLength; } set { dLength = value; } }

        public Node To { get { return nTo; } }
        public Node From { get { return nFrom; } }

        public Edge(Node nFrom, Node nTo)
            : this()
        {
            this.nFrom = nFrom;
            this.nTo = nTo;
        }

        /// <summary>
        /// Every public construction chains here first, so each edge starts with white colours and
        /// an empty label; Length starts at zero.
        /// </summary>
        private Edge()
        {
            this.cColor = Color.White;
            this.cTextColor = Color.White;
            this.strText = "";
        }
    }
}
