/*
 * Holds one order's catalogue details as read-only values. The constructor takes all seven values
 * at once and the properties only return them, so an instance never changes after it is built.
 */
using System;

namespace Evdanix.Genie.Utilities
{
    /// <summary>
    /// Summary description for OrderInfo.
    /// </summary>
    public class OrderInfo
    {
        private String orderID;
        private string catTitle;
        private string itemNumber;
        private string author;
        private string publisher;
        private bool isSerial;
        private bool isReceiving;
        /// <summary>
        /// Arguments are stored as given, with no checks, so null strings pass through to the
        /// properties unchanged.
        /// </summary>
        public OrderInfo(string OrderID,string CatTitle,string ItemNumber,
                         string Author,string Publisher,bool IsSerial,bool IsReceiving)
        {
            orderID =OrderID;
            catTitle=CatTitle;
            itemNumber=ItemNumber;
            isSerial=IsSerial;
            isReceiving=IsReceiving;

            author=Author;
            publisher=Publisher;


        }

        public String OrderID{get{return orderID;}}
        public String CatTitle{get{return catTitle;}}
        public String ItemNumber{get{return itemNumber;}}
        public String Author{get{return author;}}
        public String Publisher{get{return publisher;}}
        public bool IsSerial{get{return isSerial;}}
        public bool IsReceiving{get{return isReceiving;}}
    }
}
