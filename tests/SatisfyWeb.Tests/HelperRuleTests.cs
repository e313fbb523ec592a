/*
 * Checks the DLLforSatisfyWeb helper rules on their own: patching the static chart and agent
 * caches, reading and writing fields of delimited rows, and the stored password form. Rows builds
 * the nested patch that UpdateChartCach and UpdateAgentUserCach take, keyed first by row key and
 * then by column. For the agent cache, a reader takes a buffer tag from LoadAgentUserCach and must
 * decrement that buffer's counter when done. A patch made while one buffer is being read shows up
 * only in the other buffer.
 */
using System.Collections.Generic;
using System.Data;
using Xunit;
using Dll = DLLforSatisfyWeb.DLLforSatisfyWeb;

namespace SatisfyWeb.Tests
{
    /// <summary>Issue 4: the helper rules the model classes rest on (cache patches, '|' rows, passwords).</summary>
    public class HelperRuleTests
    {
        /// <summary>
        /// Pairs columnValues as name, value, name, value. A trailing name without a value is
        /// dropped because the loop needs i + 1 in range, and a repeated name keeps its last value.
        /// Rows("2", "TableID", "2", "ChartName", "b") gives { "2": { TableID: "2", ChartName: "b"
        /// } }.
        /// </summary>
        static Dictionary<string, Dictionary<string, string>> Rows(string key, params string[] columnValues)
        {
            var cells = new Dictionary<string, string>();
            for (int i = 0; i + 1 < columnValues.Length; i += 2) cells[columnValues[i]] = columnValues[i + 1];
            return new Dictionary<string, Dictionary<string, string>> { { key, cells } };
        }

        /// <summary>Adding, editing and deleting through the cache patch are in SeriesTests.</summary>
        [Fact]
        public void ACachePatchSkipsColumnsTheCacheHasNotAndClearEmptiesIt()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("TableID", typeof(long));
            dt.Columns.Add("ChartName", typeof(string));
            // The cache is static, so pointing it at this local table lets the asserts read the
            // patched rows straight from dt.
            Dll.ChartCach = dt;
            Dll dll = new Dll();
            // NotACol has no column in dt, yet the add still fills TableID and ChartName.
            dll.UpdateChartCach(Rows("2", "TableID", "2", "ChartName", "b", "NotACol", "x"), "TableID", "add");
            Assert.Equal("b", dt.Select("TableID=2")[0]["ChartName"]);
            dll.UpdateChartCach(null, "TableID", "clear");
            Assert.Equal(0, dt.Rows.Count);
        }

        [Fact]
        public void AnAgentCachePatchWhileTheCacheIsReadGoesToTheOtherBuffer()
        {
            long id = Db.AddAgent(Db.Unique("郑"), Db.Unique("S"), null, null, null);
            Db.ReloadAgents();
            Dll dll = new Dll();
            // "0" means AgentUserCach was handed out; any other tag means AgentUserTempCach.
            string tag = dll.LoadAgentUserCach();
            DataTable reading = tag == "0" ? Dll.AgentUserCach : Dll.AgentUserTempCach;
            dll.UpdateAgentUserCach(Rows(id.ToString(), "OLAPKey", id.ToString(), "Mobile", "139"), "OLAPKey", "edit");
            // The buffer being read still has an empty Mobile, so the edit did not touch it.
            Assert.Equal(System.DBNull.Value, reading.Select("OLAPKey=" + id)[0]["Mobile"]);
            // Releases the buffer by hand, as every reader must before the next load.
            if (tag == "0") Dll.agentuserUsedInt--; else Dll.agentuserTempUsedInt--;

            string next = dll.LoadAgentUserCach();
            // The next load hands out the other buffer, which carries the edit.
            Assert.NotEqual(tag, next);
            Assert.Equal("139", (next == "0" ? Dll.AgentUserCach : Dll.AgentUserTempCach).Select("OLAPKey=" + id)[0]["Mobile"]);
            if (next == "0") Dll.agentuserUsedInt--; else Dll.agentuserTempUsedInt--;
        }

        [Fact]
        public void SubStringHelpersWorkOnTheFieldsOfARow()
        {
            Dll dll = new Dll();
            // Positions are 1-based, and a position past the last field gives an empty string.
            Assert.Equal("b", dll.GetSubString("a|b|c", "|", 2));
            Assert.Equal("", dll.GetSubString("a|b|c", "|", 4));
            // A separator may be longer than one character.
            Assert.Equal("x", dll.GetSubString("K~#x", "~#", 2));
            // SetSubString returns the whole row with one field replaced: setting field 2 to "0"
            // and then to "1" leaves "a|1|c".
            Assert.Equal("a|1|c", dll.SetSubString(dll.SetSubString("a|b|c", "|", 2, "0"), "|", 2, "1"));
            // Counts separators, so "1-1?2-2?" gives 2, and text without the separator gives 0.
            Assert.Equal(2, dll.CountSubString("1-1?2-2?", "?"));
            Assert.Equal(0, dll.CountSubString("single", ","));
        }

        [Fact]
        public void StoredPasswordsDecodeBackAndAForeignFormMatchesNothing()
        {
            Dll dll = new Dll();
            Assert.Equal("密码pw1", dll.GetPassword(dll.SetPassword("密码pw1")));
            Assert.NotEqual("12345678", dll.SetPassword("12345678"));
            // Input that is not base64 decodes to null rather than throwing.
            Assert.Null(dll.GetPassword("not base64!"));
        }
    }
}
