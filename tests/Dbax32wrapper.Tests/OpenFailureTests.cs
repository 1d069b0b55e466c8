/*
 * Checks that each data-writing request, given a database path that does not exist, still gets a
 * reply, and that its Success is false. Each case pairs the request name with the task member that
 * carries its payload, either an empty object or a one-element array holding one.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Dbax32wrapper.Tests
{
    /// <summary>A database that cannot be opened is answered as a failure, as for the SQL requests.</summary>
    public class OpenFailureTests
    {
        [Theory]
        [InlineData("UpdateNonGeo", "EpfdDistrib", "{}")]
        [InlineData("UpdateElev", "EpfdElevs", "[{}]")]
        [InlineData("UpdateMethod", "EpfdMethod", "{}")]
        [InlineData("UpdateSatOper", "EpfdSatOpers", "[{}]")]
        [InlineData("UpdateOrbits", "EpfdOrbits", "[{}]")]
        [InlineData("WriteEpfdParam", "EpfdParams", "[{}]")]
        [InlineData("WriteEpfdFreq", "EpfdFreqs", "[{}]")]
        [InlineData("WriteSatOperScen", "EpfdSatOpersScen", "[{}]")]
        [InlineData("DeleteScenario", "ScenarioDeletes", "[{}]")]
        public void A_missing_database_answers_failure(string req, string member, string payload)
        {
            // A fresh GUID name, so no file can already be at that path.
            string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mdb");
            JObject reply = Wrapper.Run(new JObject { ["Req"] = req, ["DbFile"] = missing, [member] = JToken.Parse(payload) });
            Assert.NotNull(reply);
            Assert.False((bool)reply["Success"]);
        }
    }
}
