/*
 * Holds one point of a statistics curve: an integer value, its x-axis caption and a flag that
 * marks it invisible.
 */
namespace prireDex
{
    public class StatisticsItem
    {
        int iValue;
        string strXAxisText;
        bool bIsInvisible;

        public bool IsInvisible
        {
            get
            {
                return bIsInvisible;
            } set
            {
                bIsInvisible = value;
            }
        }
        public int Value
        {
            get
            {
                return iValue;
            }
            set
            {
                iValue = value;
            }
        }
        public string Text
        {
            get
            {
                return strXAxisText;
            }
            set
            {
                strXAxisText = value;
            }
        }
        /// <summary>
        /// A default item is invisible, with value 0 and empty text, unlike the two-argument form.
        /// </summary>
        public StatisticsItem() : this(0, "", true)
        {
        }
        /// <summary>
        /// Items created with a value and text are visible unless the three-argument form says
        /// otherwise.
        /// </summary>
        public StatisticsItem(int iValue, string strXAxisText) : 
            this(iValue, strXAxisText, false)
        {
        }
        public StatisticsItem(int iValue, string strXAxisText, bool bInvisible)
        {
            bIsInvisible = bInvisible;
            this.iValue = iValue;
            this.strXAxisText = strXAxisText;
        }
    }
}
