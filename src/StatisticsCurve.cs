/*
 * Stores one named, colored series of StatisticsItem values and passes a clicked series along with
 * mouse data. AddItem inserts each new item at the front and TrimItems cuts from the back, so once
 * a size limit is applied the oldest entries are the ones dropped. The event args class adds the
 * curve to the standard mouse details.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace prireDex
{
    /// <summary>
    /// Adds the clicked curve to the usual button, click count, position and wheel delta. The curve
    /// is set once in the constructor and can only be read after that.
    /// </summary>
    public class StatisticClickedEventArgs: MouseEventArgs
    {
        private StatisticsCurve scCurve;
        public StatisticsCurve ClickedCurve
        {
            get { return scCurve; }
        }
        public StatisticClickedEventArgs(MouseButtons bButtons, int iClicks, int iX, int iY, int iDelta, StatisticsCurve scCurve) :
            base(bButtons, iClicks, iX, iY, iDelta)
        {
            this.scCurve = scCurve;
        }
    }
    public class StatisticsCurve
    {
        Color cColor;
        string strLegend;
        bool bDrawXLegends;
        List<StatisticsItem> lItems;
        bool bVisible;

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
        public Color Color
        {
            get
            {
                return cColor;
            } set
            {
                cColor = value;
            }
        }
        public string Legend
        {
            get
            {
                return strLegend;
            } set
            {
                strLegend = value;
            }
        }
        public bool DrawXLegends
        {
            get
            {
                return bDrawXLegends;
            } set
            {
                bDrawXLegends = value;
            }
        }
        /// <summary>
        /// ToArray builds a new array. Callers can reorder or replace entries in it without
        /// changing the curve's list.
        /// </summary>
        public StatisticsItem[] GetItems()
        {
            return lItems.ToArray();
        }
        /// <summary>
        /// A curve built with no arguments is red and has an empty legend.
        /// </summary>
        public StatisticsCurve() : this(Color.Red, "")
        {
        }
        public StatisticsCurve(Color cColor, string strLegend)
        {
            this.cColor = cColor;
            lItems = new List<StatisticsItem>();
            bDrawXLegends = true;
            this.strLegend = strLegend;
            bVisible = true;
        }
        /// <summary>
        /// Removes items from the end of the list, where the oldest sit. For example, with 5 items
        /// and iMaxSize 3, indexes 4 and then 3 are removed. An iMaxSize of 0 empties the list.
        /// </summary>
        public void TrimItems(int iMaxSize)
        {
            while (lItems.Count > iMaxSize)
            {
                lItems.RemoveAt(lItems.Count - 1);
            }
        }
        /// <summary>
        /// Puts the new item at index 0, so GetItems lists items from newest to oldest.
        /// </summary>
        public void AddItem(StatisticsItem siItem)
        {
            lItems.Insert(0, siItem);
        }
    }
}
