// Toolkit replacement (BGC.IO.Logging): a log writes one file under <data>/logs/, a first line of
// JSON header and then one line per PushLine, the values joined by the delimiter. There is no log
// server here, so a push asked for at closing is only recorded.
using System;
using System.IO;
using System.Linq;
using LightJson;

namespace BGC.IO.Logging
{
    public abstract class Logger
    {
        private readonly JsonObject identity;
        private readonly string delimiter;
        private StreamWriter writer;

        public abstract string Name { get; }

        /// <summary>
        /// The file this log writes, once its first line is out.
        /// </summary>
        public string FilePath { get; private set; }

        /// <summary>
        /// Whether the log was closed asking for a push to the log server.
        /// </summary>
        public bool PushRequested { get; private set; }

        protected Logger(string applicationName, string applicationVersion, string userName, string organization,
            string study, int batteryNumber, int[] runNumbers, bool pushLogs, string delimiter)
        {
            identity = new JsonObject
            {
                { "application", applicationName },
                { "version", applicationVersion },
                { "user", userName },
                { "organization", organization },
                { "study", study },
                { "battery", batteryNumber },
                { "runs", new JsonArray(runNumbers.Select(run => (JsonValue)run).ToArray()) },
                { "push_logs", pushLogs }
            };
            this.delimiter = delimiter;
        }

        protected abstract JsonObject ConstructColumnMapping();

        protected abstract JsonObject ConstructValueMapping();

        protected virtual JsonObject ConstructAdditionalHeaders() => new JsonObject();

        protected void PushLine(params JsonValue[] values)
        {
            Open().WriteLine(string.Join(delimiter, values.Select(JsonValueToString)));
        }

        /// <summary>
        /// Strings as they are, anything else as compact JSON text.
        /// </summary>
        protected string JsonValueToString(JsonValue value) => value.AsString ?? value.ToString(false);

        public void CloseFile(bool push)
        {
            Open().Dispose();
            writer = null;
            PushRequested = push;
        }

        /// <summary>
        /// The header is written with the first line, once the derived log has set what its
        /// headers and name read.
        /// </summary>
        private StreamWriter Open()
        {
            if (writer != null)
            {
                return writer;
            }
            string folder = Path.Combine(UnityEngine.Application.persistentDataPath, "logs");
            Directory.CreateDirectory(folder);
            string stem = $"{Name}_{DateTime.Now:yyyyMMdd_HHmmss}";
            FilePath = Path.Combine(folder, stem + ".txt");
            for (int copy = 2; File.Exists(FilePath); copy++)
            {
                FilePath = Path.Combine(folder, $"{stem}_{copy}.txt");
            }
            var header = new JsonObject();
            foreach (var pair in identity)
            {
                header.Add(pair.Key, pair.Value);
            }
            header.Add("column_mapping", ConstructColumnMapping());
            header.Add("value_mapping", ConstructValueMapping());
            foreach (var pair in ConstructAdditionalHeaders())
            {
                header.Add(pair.Key, pair.Value);
            }
            writer = new StreamWriter(FilePath) { AutoFlush = true };
            writer.WriteLine(header.ToString(false));
            return writer;
        }
    }
}
