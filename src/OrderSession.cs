/*
 * Holds the state of one order-editing session: the current order's number and ID, the first and
 * last order numbers, the item table with its selected row, and a hashtable reachable only through
 * the read-only DeleteList property. The constructor leaves the strings empty, selects no item
 * (-1), marks the current item as new and hides receiving info.
 */
using System.Collections;
using System.Data;

namespace Evdanix.Genie
{
    /// <summary>
    /// Summary description for OrderSession.
    /// </summary>
    public class OrderSession
    {
        private Hashtable deleteList;

        public OrderSession()
        {
            CurrentOrderNumber = "";
            CurrentOrdID = "";
            FirstOrderNumber = "";
            LastOrderNumber = "";
            IsCurrentItemNew = true;
            SelectedItemIndex = -1;
            deleteList = new Hashtable();
            ShowReceivingInfo = false;
        }

        public bool ShowReceivingInfo { get; set; }

        public bool IsCurrentItemNew { get; set; }

        /// <summary>
        /// Left null by the constructor, so it must be assigned before its rows are read.
        /// </summary>
        public DataTable ItemTable { get; set; }

        public string CurrentOrderNumber { get; set; }

        public string CurrentOrdID { get; set; }

        public string FirstOrderNumber { get; set; }

        public string LastOrderNumber { get; set; }

        public int SelectedItemIndex { get; set; }

        public Hashtable DeleteList
        {
            get { return deleteList; }
        }
    }
}
