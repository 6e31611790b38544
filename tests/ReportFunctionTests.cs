/*
 * Checks the Functions helpers on values built by joining entries with Utils.ReportSeparator;
 * every result, counts included, is compared as a string.
 */
using Evdanix.Genie.Utilities;
using Xunit;

namespace Genie.Tests
{
    // The report field functions (%%Count, %%First, %%Entries, %%Words) on a value whose entries are
    // joined with Utils.ReportSeparator.
    public class ReportFunctionTests
    {
        /// <summary>
        /// Taken from Utils so the test values use the same separator the report code splits on.
        /// </summary>
        private static readonly string Sep = Utils.ReportSeparator;

        [Fact]
        public void CountAndFirstEntry()
        {
            // An empty value counts as zero entries, not one.
            Assert.Equal("0", Functions.GetCount(""));
            Assert.Equal("3", Functions.GetCount("a" + Sep + "b" + Sep + "c"));
            Assert.Equal("a", Functions.GetFirstEntry("a" + Sep + "b"));
            Assert.Equal("", Functions.GetFirstEntry(""));
        }

        [Fact]
        public void NumberOfEntriesKeepsAtMostCountEntries()
        {
            string value = "a" + Sep + "b" + Sep + "c";

            Assert.Equal("a" + Sep + "b", Functions.GetNumberOfEntries(value, 2));
            Assert.Equal(value, Functions.GetNumberOfEntries(value, 5));
            // A count of 0, like a count above the number of entries, returns the value unchanged.
            Assert.Equal(value, Functions.GetNumberOfEntries(value, 0));
        }

        [Fact]
        public void NumberOfWordsTakesWordsOfTheFirstEntryOnly()
        {
            // Words after the second are dropped, and the second entry is dropped entirely.
            Assert.Equal("The quick", Functions.GetNumberOfWords("The quick brown fox" + Sep + "Other entry", 2));
            Assert.Equal("Short", Functions.GetNumberOfWords("Short", 4));
            // With 0 the whole first entry comes back.
            Assert.Equal("The quick brown", Functions.GetNumberOfWords("The quick brown", 0));
        }
    }
}
