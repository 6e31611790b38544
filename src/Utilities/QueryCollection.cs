/*
 * Parses a URL with a query string into an ordered list of name/value pairs, lets callers read,
 * replace, add or remove parameters, and rebuilds the URL with ToString. The constructor splits
 * off everything up to and including the first '?' as AppUrl, and every later method works on the
 * shared QueryList. Name lookups compare upper-cased names, so "type" and "TYPE" match.
 * ReplaceSearch and its helper treat QB/QF/QI parameters as numbered search rows and add a new row
 * when a field is not yet present.
 */
using System;
using System.Collections;

namespace Evdanix.Genie.Utilities
{
	/// <summary>
	/// Summary description for QueryCollection.
	/// </summary>
	public class QueryCollection
	{
        /// <summary>
        /// Keeps pairs in the order they were parsed or added, and duplicate names are allowed;
        /// ToString writes them back in this order.
        /// </summary>
        private System.Collections.ArrayList QueryList = new System.Collections.ArrayList();


        public QueryCollection(string querystring)
        {
            buildCollection(querystring);
        }

        private string appUrl;
        private string[] roughSplit;

        /// <summary>
        /// With no '?' IndexOf gives -1, so AppUrl becomes "" and the whole string is read as the
        /// query. Example: "page.aspx?&amp;a=1&amp;&amp;b=2&amp;" keeps "page.aspx?" as AppUrl and
        /// trims the outer '&amp;'. The empty piece between "&amp;&amp;" is skipped, which leaves
        /// a=1 and b=2.
        /// </summary>
        private void buildCollection(string querystring)
        {
            int i=querystring.IndexOf('?');
            AppUrl =querystring.Substring(0,i+1);

            querystring =querystring.Remove(0,i+1);
            querystring=querystring.Trim('&');

            roughSplit = querystring.Split('&');

            foreach(string eachPair in roughSplit)
            {
                if(!string.IsNullOrEmpty(eachPair))
                {
                    // A pair with no '=' gets an empty value. A value holding '=' is kept whole,
                    // since only the first '=' splits name from value.
                    string[] namedPair=eachPair.Split(new char[]{'='},2);
                    ParamPair ap=new ParamPair(namedPair[0],namedPair.Length>1 ? namedPair[1] : "");
                    QueryList.Add(ap);
                }

            }


        }

        /// <summary>
        /// Returns the first match only and null when the name is absent, so an absent parameter
        /// differs from one with an empty value.
        /// </summary>
        public string GetParamVal(string paramName)
        {
            foreach(ParamPair pair in QueryList)
            {
                if(pair.PName.ToUpper()==paramName.ToUpper())
                    return pair.PValue;
            }
            return null;
        }

        /// <summary>
        /// Hands back the stored pair itself, so setting its PValue changes the collection.
        /// </summary>
        public ParamPair GetParamPair(string paramName)
        {
            foreach(ParamPair pair in QueryList)
            {
                if(pair.PName.ToUpper()==paramName.ToUpper())
                    return pair;
            }
            return null;
        }


        /// <summary>
        /// Returns the internal list, not a copy; changes made through it show up in ToString.
        /// </summary>
        public ArrayList GetQueryList()
        {
            return QueryList;
        }


        public string AppUrl
        {
            get{return appUrl;}
            set{appUrl =value;}
        }

        /// <summary>
        /// 입력된 파라메터의 값만 바꿔준다.
        /// </summary>
        /// <param name="paramName"></param>
        /// <param name="paramValue"></param>
        public void ReplaceParamVal(string paramName,string paramValue)
        {
            // Every pair with a matching name is updated, not just the first; a new pair is
            // appended at the end only when none matched.
            bool exist=false;
            foreach(ParamPair pair in QueryList)
            {
                if(pair.PName.ToUpper()==paramName.ToUpper())
                { pair.PValue =paramValue;
                    exist=true;
                }
            }
            
            if(!exist)
            {
                ParamPair appairn=new ParamPair(paramName,paramValue);
                QueryList.Add(appairn);
            }
        }

        /// <summary>
        /// 해당파라메터를 제거 시킨다.
        /// </summary>
        /// <param name="paramName"></param>
        public void RemoveParam(string paramName)
        {
            // Walks backwards so RemoveAt does not shift items that have not been checked yet; all
            // matches are removed.
            for(int i=QueryList.Count-1;i>=0;i--)
            {
                ParamPair pair=(ParamPair)QueryList[i];
                if(pair.PName.ToUpper()==paramName.ToUpper())
                {
                    QueryList.RemoveAt(i);
                }
            }

        }


        /// <summary>
        /// 입력된 필드가 있으면 해당 필드의 Index를 찾아서 값을 바꿔 주고
        /// 없으면 새로 입력필드를 생성해준다.
        /// </summary>
        /// <param name="field"></param>
        /// <param name="criteria"></param>
        public void ReplaceSearch(string field,string criteria)
        {

            // The field value is compared case-insensitively but the QF prefix is matched
            // case-sensitively; if several rows carry the same field, the last one's index is
            // used.
            string index="";
            bool exist=false;
            foreach(ParamPair eachPair in QueryList)
            {

                 // Search rows are numbered triples QB<n>, QF<n> and QI<n>: boolean, field,
                 // criteria. Only one digit of the index is read, so "QF12" is treated as row 1.
                 // Names shorter than two characters are not search rows.
                 if(eachPair.PName.StartsWith("QF",StringComparison.Ordinal) && eachPair.PValue.ToUpper()==field.ToUpper())
                 {
                     index =eachPair.PName.Substring(2,1);
                     exist=true;

                 }
            }

            if(exist)
            {
                foreach(ParamPair pair in QueryList)
                {
                    if(pair.PName.ToUpper()=="QI" +index)
                    pair.PValue=criteria;
                }
            }
            else
            {
                // A new row gets the index after the highest QF number and the boolean "AND". With
                // QF1 and QF2 present it adds QB3, QF3 and QI3; an empty list gives row 1.
                string ind=getAvailableIndex();
                ParamPair ap=new ParamPair("QB"+ind,"AND");
                ParamPair af=new ParamPair("QF" +ind,field);
                ParamPair ai=new ParamPair("QI" +ind ,criteria);

                QueryList.Add(ap);
                QueryList.Add(af);
                QueryList.Add(ai);
            }

        }

        private string getAvailableIndex()
        {
            int maxIndex=0;
            foreach(ParamPair eachPair in QueryList)
            {
                if(eachPair.PName.StartsWith("QF",StringComparison.Ordinal))
                {
                    int num=int.Parse(eachPair.PName.Substring(2,1));
                    if(num >maxIndex)
                        maxIndex=num;
                }
            }
            maxIndex++;

            return maxIndex.ToString();
        }

        /// <summary>
        /// Names and values are joined as stored, with no URL encoding, and the last '&amp;' is
        /// trimmed; an empty list gives AppUrl alone.
        /// </summary>
        public override string ToString()
        {
            string s="";
            foreach(ParamPair pair in QueryList)
            {
                s +=pair.PName+"="+pair.PValue+"&";
            }
            s =s.TrimEnd('&');

            return AppUrl + s;
        }

	}

    #region class ParamPair

    public class ParamPair
    {
        private string  pName;
        private string pValue;
        public ParamPair(string pName,string pValue)
        {
            PName=pName;
            PValue=pValue;
        }

        public string PName{get{return pName;}set{pName =value;}}

        public string PValue{get{return pValue;}set{pValue=value;}}
    }
    #endregion


}
