/*
 * Imitates a MongoDB server on loopback port 27017, answering the handshake and keeping each
 * collection's indexes in memory.
 */
#:package MongoDB.Bson@2.30.0
// Stands in for a MongoDB server: answers what the driver sends here.
using MongoDB.Bson;
using MongoDB.Bson.Serialization;

var indexes = new Dictionary<string, BsonArray>();
var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 27017);
listener.Start();
while (true)
{
    var client = listener.AcceptTcpClient();
    _ = Task.Run(() => Serve(client.GetStream()));
}

void Serve(Stream stream)
{
    var reader = new BinaryReader(stream);
    var writer = new BinaryWriter(new BufferedStream(stream));
    while (true)
    {
        var length = reader.ReadInt32();
        var id = reader.ReadInt32();
        reader.ReadInt32();
        var query = reader.ReadInt32() == 2004;
        var body = reader.ReadBytes(length - 16);
        var start = query ? Array.IndexOf(body, (byte)0, 4) + 9 : 5;
        var document = Answer(BsonSerializer.Deserialize<BsonDocument>(body[start..])).ToBson();
        writer.Write(16 + (query ? 20 : 5) + document.Length);
        writer.Write(0);
        writer.Write(id);
        writer.Write(query ? 1 : 2013);
        writer.Write(new byte[query ? 16 : 5]);
        if (query)
        {
            writer.Write(1);
        }
        writer.Write(document);
        writer.Flush();
    }
}

BsonDocument Answer(BsonDocument command)
{
    var name = command.GetElement(0).Name;
    if (name == "isMaster")
    {
        return new BsonDocument { { "ismaster", true }, { "maxWireVersion", 8 }, { "connectionId", 1 }, { "ok", 1 } };
    }
    var space = command["$db"] + "." + command[0];
    lock (indexes)
    {
        indexes.TryAdd(space, [new BsonDocument { { "key", new BsonDocument("_id", 1) }, { "name", "_id_" } }]);
        var list = indexes[space];
        foreach (var index in command.GetValue("indexes", new BsonArray()).AsBsonArray)
        {
            // Skips a known name even with another key; a real server returns an error.
            if (!list.Any(existing => existing["name"] == index["name"]))
            {
                list.Add(index);
            }
        }
        return name == "createIndexes" ? new BsonDocument("ok", 1) : new BsonDocument { { "cursor", new BsonDocument { { "id", 0L }, { "ns", space }, { "firstBatch", list.DeepClone() } } }, { "ok", 1 } };
    }
}
