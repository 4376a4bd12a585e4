using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Driver;
using System;
using System.Threading.Tasks;

namespace ConsoleApplication1
{
    class Program
    {

        public enum TestEnum
        {
            Val1,
            Val2,
            Val3
        }

        [System.Runtime.Serialization.DataContract]
        public class Doc
        {
            private ObjectId _ObjectId;
            /// <summary>
            /// BsonId maps this property to the document's _id field.
            /// </summary>
            [BsonId]
            [System.Runtime.Serialization.DataMember]
            public ObjectId ObjectId
            {
                get { return _ObjectId; }
                set { _ObjectId = value; }
            }
            [System.Runtime.Serialization.DataMember]
            public TestEnum Enum
            {
                get { return _Enum; }
                set { _Enum = value; }
            }
            private TestEnum _Enum;
        }

        static void Main(string[] args)
        {
            // Main does not await Test, so ContinueWith is the only place a failure surfaces, and
            // it prints the flattened exception if the task faulted.
            Test().ContinueWith(r => { if (r.Exception != null) Console.WriteLine(r.Exception.Flatten()); });
            // Keeps the process alive while Test runs in the background, until console input
            // arrives.
            Console.Read();
        }

        static async Task Test()
        {
            var dbSettings = new MongoClientSettings();
            dbSettings.Server = new MongoServerAddress("localhost", 27017);
            dbSettings.ConnectionMode = ConnectionMode.Automatic;

            var dbClient = new MongoClient(dbSettings);
            var db = dbClient.GetDatabase("TestDb");
            // Getting the database and collection sends nothing to the server; the index call
            // below is the first round trip.
            var col = db.GetCollection<Doc>("TestCol");

            var indexDef = new IndexKeysDefinitionBuilder<Doc>();

            // The compound key puts Enum first, so queries filtering on Enum can also read
            // ObjectId in index order.
            await col.Indexes.CreateOneAsync(indexDef.Ascending(m => m.Enum).Ascending(m => m.ObjectId), new CreateIndexOptions() { Name = "IX_QueuedMessages" }).ConfigureAwait(false);
        }

    }
}
