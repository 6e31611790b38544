/*
 * Holds six strings that describe a query: a name, a heading, a textbase, a report, the query text
 * and a sort order. Each property reads and writes its own field with no checks or conversion, and
 * the class has no behaviour of its own.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Evdanix.Genie.Utilities;

namespace Evdanix.Genie.Utilities
{
	/// <summary>
	/// Summary description for UserDataQuery.
	/// </summary>
	public class UserDataQuery
	{
		public UserDataQuery()
		{
		}

        public String Name
        {
            set
            {
                name = value;
            }
            get
            {
                return name;
            }
        }

        public String Heading
        {
            set
            {
                heading = value;
            }
            get
            {
                return heading;
            }
        }

        public String TextbaseName
        {
            set
            {
                textbaseName = value;
            }
            get
            {
                return textbaseName;
            }
        }

        public String ReportName
        {
            set
            {
                reportName = value;
            }
            get
            {
                return reportName;
            }
        }

        /// <summary>
        /// The query text is stored exactly as given; nothing here parses or runs it.
        /// </summary>
        public String Query
        {
            set
            {
                query = value;
            }
            get
            {
                return query;
            }
        }

        public String SortBy
        {
            set
            {
                sortBy = value;
            }
            get
            {
                return sortBy;
            }
        }

        /// <summary>
        /// Fields start as empty strings, so the getters return "" rather than null until a value
        /// is set, though a setter can still store null.
        /// </summary>
        private String name = "";
        private String heading = "";
        private String textbaseName = "";
        private String reportName = "";
        private String query = "";
        private String sortBy = "";

    }

}
