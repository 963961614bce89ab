// Stand-in for the two web services the handhelds talk to, which are not on this machine:
// the synchronisation service (gzipped XML SyncRequest in, SyncResponse out, rows kept in its own
// SQLite file) and the software update service (answers from an updates file, serves the zips).
//
//   mono StubServices.exe --port 8085 --db server.db [--seed seed.sql] [--updates updates.txt]
//
// POST /sync         a SyncRequest (upload or download)
// GET  /update?DeviceId=..&SoftwareGroup=..&Version=..   key=value lines: NewVersionRequired,
//                    UpdateURL, Description, Version
// GET  /files/NAME   the zip named in the updates file
// The updates file has one line per group: group|newest version|description|zip path.
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Serialization;
using PelmeDor.Synchronisation;

static class StubServices
{
    static readonly XmlSerializer requestSerializer = new XmlSerializer(typeof(SyncRequest));
    static readonly XmlSerializer responseSerializer = new XmlSerializer(typeof(SyncResponse));
    static readonly object dbLock = new object();
    static SQLiteConnection db;
    static string updatesFile;
    static int port;

    static int Main(string[] args)
    {
        var options = new Dictionary<string, string>();
        for (int i = 0; i + 1 < args.Length; i += 2) options[args[i].TrimStart('-')] = args[i + 1];
        port = int.Parse(options.ContainsKey("port") ? options["port"] : "8085");
        options.TryGetValue("updates", out updatesFile);

        db = new SQLiteConnection("Data Source=" + (options.ContainsKey("db") ? options["db"] : "server.db"));
        db.Open();
        if (options.ContainsKey("seed"))
            using (var cmd = new SQLiteCommand(File.ReadAllText(options["seed"]), db)) cmd.ExecuteNonQuery();

        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Console.WriteLine("Stand-in services listening on http://127.0.0.1:{0}/", port);
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            System.Threading.ThreadPool.QueueUserWorkItem(_ => Handle(context));
        }
    }

    static void Handle(HttpListenerContext context)
    {
        try
        {
            string path = context.Request.Url.AbsolutePath;
            byte[] body;
            if (path.StartsWith("/update"))
                body = Encoding.UTF8.GetBytes(CheckUpdate(context.Request.QueryString));
            else if (path.StartsWith("/files/"))
                body = File.ReadAllBytes(FindUpdates().First(u => Path.GetFileName(u[3]) == Uri.UnescapeDataString(path.Substring(7)))[3]);
            else
                body = Sync(context.Request.InputStream);
            context.Response.OutputStream.Write(body, 0, body.Length);
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            context.Response.StatusCode = 500;
        }
        context.Response.Close();
    }

    // ---- update service ----

    static List<string[]> FindUpdates()
    {
        string folder = Path.GetDirectoryName(Path.GetFullPath(updatesFile));
        return File.ReadAllLines(updatesFile)
            .Where(l => l.Trim().Length > 0 && !l.StartsWith("#"))
            .Select(l => l.Split('|').Select(s => s.Trim()).ToArray())
            .Select(u => new[] { u[0], u[1], u[2], Path.Combine(folder, u[3]) })
            .ToList();
    }

    static string CheckUpdate(System.Collections.Specialized.NameValueCollection query)
    {
        string[] update = FindUpdates().FirstOrDefault(u => u[0] == (query["SoftwareGroup"] ?? ""));
        string version = query["Version"] ?? "";
        bool required = update != null && (version == "" || new Version(version) < new Version(update[1]));
        Console.WriteLine("Update check from {0}: group '{1}' version '{2}' -> {3}", query["DeviceId"], query["SoftwareGroup"], version, required);
        if (!required) return "NewVersionRequired=0\n";
        return string.Format("NewVersionRequired=1\nUpdateURL=http://127.0.0.1:{0}/files/{1}\nDescription={2}\nVersion={3}\n",
            port, Uri.EscapeDataString(Path.GetFileName(update[3])), update[2], update[1]);
    }

    // ---- sync service ----

    static byte[] Sync(Stream input)
    {
        SyncRequest request;
        using (var zip = new GZipStream(input, CompressionMode.Decompress))
            request = (SyncRequest)requestSerializer.Deserialize(zip);

        var response = new SyncResponse();
        lock (dbLock)
        {
            if (request.UploadRequest != null) response.UploadResponse = Upload(request.UploadRequest);
            if (request.DownloadRequest != null) response.DownloadResponse = Download(request.DownloadRequest);
        }
        Console.WriteLine("Sync from {0}: {1} uploaded, {2} downloaded", request.DeviceIdentifier,
            response.UploadResponse?.TableChangeResults.Sum(t => t.RecordChangeResults.Count) ?? 0,
            response.DownloadResponse?.ServerChanges.Sum(t => t.Records.Count) ?? 0);

        using (var ms = new MemoryStream())
        {
            using (var zip = new GZipStream(ms, CompressionMode.Compress, true))
                responseSerializer.Serialize(zip, response);
            return ms.ToArray();
        }
    }

    static string Name(string identifier) => "[" + identifier.Replace("]", "]]") + "]";

    static string Stamp() => DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fffffff");

    static void EnsureTable(string entity, string[] columns)
    {
        Execute(string.Format("CREATE TABLE IF NOT EXISTS {0} (Id INTEGER PRIMARY KEY AUTOINCREMENT, LastModified TEXT NOT NULL)", Name(entity)));
        var existing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        using (var cmd = new SQLiteCommand("PRAGMA table_info(" + Name(entity) + ")", db))
        using (var reader = cmd.ExecuteReader())
            while (reader.Read()) existing.Add(reader.GetString(1));
        foreach (string column in columns.Where(c => !existing.Contains(c)))
            Execute(string.Format("ALTER TABLE {0} ADD COLUMN {1}", Name(entity), Name(column)));
    }

    static int Execute(string sql, params object[] values)
    {
        using (var cmd = new SQLiteCommand(sql, db))
        {
            for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            return cmd.ExecuteNonQuery();
        }
    }

    static SyncUploadResponse Upload(SyncUploadRequest request)
    {
        var response = new SyncUploadResponse();
        foreach (SyncTable table in request.ClientChanges)
        {
            EnsureTable(table.EntityName, table.ColumnNames);
            var result = new SyncTableChangeResult { EntityName = table.EntityName };
            string[] parameters = table.ColumnNames.Select((c, i) => "@p" + (i + 1)).ToArray();
            foreach (SyncRecord record in table.Records)
            {
                object[] values = new object[] { Stamp() }.Concat(record.Values).ToArray();
                var change = new SyncRecordChangeResult { ClientId = record.ClientId };
                if (record.ClientId != 0)
                {
                    Execute(string.Format("INSERT INTO {0} (LastModified{1}) VALUES (@p0{2})", Name(table.EntityName),
                        string.Concat(table.ColumnNames.Select(c => ", " + Name(c))), string.Concat(parameters.Select(p => ", " + p))), values);
                    change.ServerId = db.LastInsertRowId;
                    change.Success = true;
                }
                else
                {
                    change.ServerId = record.ServerId;
                    change.Success = Execute(string.Format("UPDATE {0} SET LastModified = @p0{1} WHERE Id = @p{2}", Name(table.EntityName),
                        string.Concat(table.ColumnNames.Select((c, i) => ", " + Name(c) + " = " + parameters[i])), values.Length),
                        values.Concat(new object[] { record.ServerId }).ToArray()) == 1;
                }
                result.RecordChangeResults.Add(change);
            }
            response.TableChangeResults.Add(result);
        }
        return response;
    }

    static SyncDownloadResponse Download(SyncDownloadRequest request)
    {
        var response = new SyncDownloadResponse();
        int remaining = request.BatchSize;
        foreach (SyncTableRequest tableRequest in request.SyncTableRequests)
        {
            var table = new SyncTable { EntityName = tableRequest.EntityName, ColumnNames = tableRequest.ColumnNames, Records = new List<SyncRecord>() };
            response.ServerChanges.Add(table);
            if (remaining <= 0) continue;
            EnsureTable(tableRequest.EntityName, tableRequest.ColumnNames);

            string lastModified = tableRequest.LastModified.HasValue
                ? DateTime.SpecifyKind(tableRequest.LastModified.Value, tableRequest.LastModified.Value.Kind == DateTimeKind.Local ? DateTimeKind.Local : DateTimeKind.Utc)
                    .ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss.fffffff")
                : "";
            var sql = new StringBuilder(string.Format("SELECT Id, LastModified{0} FROM {1} WHERE (LastModified > @lm OR (LastModified = @lm AND Id > @id))",
                string.Concat(tableRequest.ColumnNames.Select(c => ", " + Name(c))), Name(tableRequest.EntityName)));
            using (var cmd = new SQLiteCommand(db))
            {
                cmd.Parameters.AddWithValue("@lm", lastModified);
                cmd.Parameters.AddWithValue("@id", tableRequest.LastId);
                for (int i = 0; i < tableRequest.FilterParameters.Count; i++)
                {
                    sql.AppendFormat(" AND {0} = @f{1}", Name(tableRequest.FilterParameters[i].Key), i);
                    cmd.Parameters.AddWithValue("@f" + i, tableRequest.FilterParameters[i].Value);
                }
                sql.Append(" ORDER BY LastModified, Id LIMIT @limit");
                cmd.Parameters.AddWithValue("@limit", remaining);
                cmd.CommandText = sql.ToString();
                using (var reader = cmd.ExecuteReader())
                    while (reader.Read())
                        table.Records.Add(new SyncRecord
                        {
                            ServerId = reader.GetInt64(0),
                            LastModified = DateTime.SpecifyKind(DateTime.Parse(reader.GetString(1), System.Globalization.CultureInfo.InvariantCulture), DateTimeKind.Utc),
                            Values = Enumerable.Range(2, reader.FieldCount - 2).Select(i => reader.IsDBNull(i) ? null : reader.GetValue(i)).ToArray(),
                        });
            }
            remaining -= table.Records.Count;
        }
        return response;
    }
}
