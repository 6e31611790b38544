/*
 * Checks QueryCollection by building it from a full URL or a bare query string, then reading
 * parameters back through GetParamVal, GetParamPair and GetQueryList, in some tests after edits by
 * ReplaceSearch, ReplaceParamVal and RemoveParam. Each test builds its own instance, so no state
 * carries from one test to the next.
 */
using Evdanix.Genie.Utilities;
using Xunit;

namespace Genie.Tests
{
    // The query string a search page hands to the report page, as QueryCollection parses and edits it.
    public class QueryCollectionTests
    {
        [Fact]
        public void ParsesUrlAndLooksUpParametersIgnoringCase()
        {
            // The leading '&' and the trailing '&&' add no parameters, so only TN, QF1 and QI1
            // count below.
            var qc = new QueryCollection("catalog_report.aspx?&TN=Catalog&QF1=Title&QI1=rivers&&");

            // AppUrl keeps the text before the query, including the '?'.
            Assert.Equal("catalog_report.aspx?", qc.AppUrl);
            Assert.Equal("Catalog", qc.GetParamVal("tn"));
            Assert.Equal("rivers", qc.GetParamPair("qi1").PValue);
            // An absent name gives null, not an empty string.
            Assert.Null(qc.GetParamVal("QY"));
            Assert.Equal(3, qc.GetQueryList().Count);
        }

        [Fact]
        public void AValueKeepsItsEqualsSignsAFlagHasNoValueAndAOneLetterNameIsNoSearchRow()
        {
            var qc = new QueryCollection("catalog_report.aspx?QY=find CatID=12&Print&N=5&QF1=Title&QI1=rivers");

            // Only the first '=' splits name from value, so QY keeps 'CatID=12' whole.
            Assert.Equal("find CatID=12", qc.GetParamVal("QY"));
            // A name without '=' reads back as an empty string, unlike the null of an absent name.
            Assert.Equal("", qc.GetParamVal("Print"));
            // N=5 is not taken as a search row, so the Title row numbered 1 is the one edited.
            qc.ReplaceSearch("Title", "lakes");
            Assert.Equal("lakes", qc.GetParamVal("QI1"));
        }

        [Fact]
        public void ReplaceSearchEditsTheRowOfTheFieldOrAddsAnAndRow()
        {
            // Rows 1 and 3 exist, so a new row takes number 4, one past the highest, not the gap
            // at 2.
            var qc = new QueryCollection("TN=Catalog&QB1=AND&QF1=Title&QI1=rivers&QF3=Author&QI3=Smith");

            qc.ReplaceSearch("title", "lakes");
            Assert.Equal("lakes", qc.GetParamVal("QI1"));

            qc.ReplaceSearch("Subject", "water");
            Assert.Equal("AND", qc.GetParamVal("QB4"));
            Assert.Equal("Subject", qc.GetParamVal("QF4"));
            Assert.Equal("water", qc.GetParamVal("QI4"));
        }

        [Fact]
        public void ReplaceParamValUpdatesOrAppendsAndRemoveParamDropsEveryMatch()
        {
            var qc = new QueryCollection("TN=Catalog&NP=1&np=2");

            qc.ReplaceParamVal("NP", "3");
            Assert.Equal("3", qc.GetParamVal("np"));
            qc.ReplaceParamVal("MR", "10");
            Assert.Equal("10", qc.GetParamVal("MR"));

            // NP and np both go, leaving TN and MR for a count of 2.
            qc.RemoveParam("np");
            Assert.Null(qc.GetParamVal("NP"));
            Assert.Equal(2, qc.GetQueryList().Count);
        }
    }
}
