using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace TestSchedule.DTO.Remoting
{
    /// <summary>
    /// Pipe names shared by the TestScheduler's servers and their clients, built from the GUID tokens
    /// given to TestScheduler with -N (notification) and -C (command).
    /// </summary>
    public static class PipeNames
    {
        /// <summary>Well-known pipe on which every running TestScheduler answers with its ServerInfo.</summary>
        public const string Sentinel = "TestSchedulerSentinel";

        public static string Notification(Guid token) => "TestSchedulerNotification_" + token.ToString("N");

        public static string Command(Guid token) => "TestSchedulerCommand_" + token.ToString("N");
    }

    public enum PipeMessageType { TaskStatusChange, TaskStop, FullStop, StatusReportRequest, TaskPlanCompleted, ServerInfo }

    /// <summary>
    /// One message on a pipe: a UTF-8 line holding one JSON object, {"type": ..., "payload": ...}.
    /// Payloads: TaskStatusChangeEvent, TaskStopCommandEvent, FullStopCommandEvent, ServerInfo, or none.
    /// </summary>
    public class PipeMessage
    {
        private static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings { Converters = { new StringEnumConverter() } });

        [JsonProperty("type", Required = Required.Always)]
        [JsonConverter(typeof(StringEnumConverter))]
        public PipeMessageType Type { get; set; }

        [JsonProperty("payload", NullValueHandling = NullValueHandling.Ignore)]
        public JToken Payload { get; set; }

        public T PayloadAs<T>() => Payload.ToObject<T>(Serializer);

        public static string Serialize(PipeMessageType type, object payload = null)
        {
            var message = new PipeMessage { Type = type, Payload = payload == null ? null : JToken.FromObject(payload, Serializer) };
            return JsonConvert.SerializeObject(message, Formatting.None);
        }

        public static PipeMessage Deserialize(string line) => JsonConvert.DeserializeObject<PipeMessage>(line);

        /// <summary>Writes one message line and flushes it.</summary>
        public static void Write(TextWriter writer, PipeMessageType type, object payload = null)
        {
            writer.WriteLine(Serialize(type, payload));
            writer.Flush();
        }

        /// <summary>Reads the next message, or null at the end of the stream.</summary>
        public static PipeMessage Read(TextReader reader)
        {
            var line = reader.ReadLine();
            return line == null ? null : Deserialize(line);
        }
    }
}
