/*
 * Starts the backend as a child process and polls the indexes of TestDb.TestCol on the default
 * local server, then checks the compound index key and that the backend printed nothing.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using System.Diagnostics;
using System.Threading;
using Xunit;

namespace ConsoleApplication1
{
    public class ProgramTests
    {
        [Fact]
        public void CreatesIndex()
        {
            var program = Process.Start(new ProcessStartInfo("dotnet", "Backend.dll") { RedirectStandardInput = true, RedirectStandardOutput = true });
            var indexes = new MongoClient().GetDatabase("TestDb").GetCollection<BsonDocument>("TestCol").Indexes;
            BsonDocument index = null;
            // There are up to 30 one-second polls; if the index never appears it stays null, so
            // index? makes the first assert fail rather than throw.
            for (var tries = 0; index == null && tries < 30; tries++)
            {
                Thread.Sleep(1000);
                index = indexes.List().ToList().Find(found => found["name"] == "IX_QueuedMessages");
            }
            program.StandardInput.Close();
            Assert.Equal("{ \"Enum\" : 1, \"_id\" : 1 }", index?["key"].ToString());
            Assert.Equal("", program.StandardOutput.ReadToEnd());
        }
    }
}
