/*
 * Maps a JSON print-job record onto a tree of plain classes, with a job holding its command,
 * trace, collection info and result, and converts it both ways with Newtonsoft.Json. FromJson and
 * the ToJson extension both pass the shared Converter.Settings. As a result, reading and writing
 * treat metadata keys as plain data, keep date-like strings as strings, and leave null members out
 * of the output. ParseStringConverter maps long values to and from JSON strings.
 */
namespace sysarex
{
    using System;
    using System.Collections.Generic;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using System.Globalization;
    
    /// <summary>
    /// Root of the job record; each JsonProperty name fixes the JSON key, so renaming a C# property
    /// leaves the wire format unchanged.
    /// </summary>
    public class PrinterhubJob
    {
        [JsonProperty("Version")]
        public long Version { get; set; }

        [JsonProperty("Cmd")]
        public Cmd Cmd { get; set; }

        [JsonProperty("FilePath")]
        public string FilePath { get; set; }

        [JsonProperty("SourceFileName")]
        public string SourceFileName { get; set; }

        [JsonProperty("Trace")]
        public Trace Trace { get; set; }

        [JsonProperty("SysaRexInfo")]
        public SysaRexInfo SysaRexInfo { get; set; }

        [JsonProperty("Result")]
        public JobResult Result { get; set; }

        /// <summary>
        /// Keys absent from the JSON leave properties at their defaults, e.g. Result stays null and
        /// Version stays 0.
        /// </summary>
        public static PrinterhubJob FromJson(string json) => JsonConvert.DeserializeObject<PrinterhubJob>(json, Converter.Settings);
    }

    /// <summary>
    /// The command block of a job: receivers, page and part counts, free text, and the command and
    /// parameter groups.
    /// </summary>
    public class Cmd
    {
        [JsonProperty("Receiver")]
        public List<string> Receiver { get; set; }

        [JsonProperty("Pages")]
        public long Pages { get; set; }

        [JsonProperty("Parts")]
        public long Parts { get; set; }

        [JsonProperty("Text")]
        public string Text { get; set; }

        [JsonProperty("Commands")]
        public Commands Commands { get; set; }

        [JsonProperty("Parameters")]
        public Parameters Parameters { get; set; }
    }

    /// <summary>
    /// Each property holds the raw string for one single-letter JSON key; nothing here parses it
    /// further.
    /// </summary>
    public class Commands
    {
        [JsonProperty("B")]
        public string B { get; set; }

        [JsonProperty("C")]
        public string C { get; set; }

        [JsonProperty("K")]
        public string K { get; set; }

        [JsonProperty("P")]
        public string P { get; set; }

        [JsonProperty("E")]
        public string E { get; set; }

        [JsonProperty("S")]
        public string S { get; set; }

        [JsonProperty("Z")]
        public string Z { get; set; }

        [JsonProperty("U")]
        public string U { get; set; }

        [JsonProperty("N")]
        public string N { get; set; }
    }

    /// <summary>
    /// Every value, Baudrate and SendTime included, is typed as string, so no number or date
    /// parsing happens when the job is read.
    /// </summary>
    public class Parameters
    {
        [JsonProperty("Baudrate")]
        public string Baudrate { get; set; }

        [JsonProperty("ECM")]
        public string Ecm { get; set; }

        [JsonProperty("Comment")]
        public string Comment { get; set; }

        [JsonProperty("Preview")]
        public string Preview { get; set; }

        [JsonProperty("RecipientName")]
        public string RecipientName { get; set; }

        [JsonProperty("Subject")]
        public string Subject { get; set; }

        [JsonProperty("SendTime")]
        public string SendTime { get; set; }

        [JsonProperty("UserName")]
        public string UserName { get; set; }

        [JsonProperty("NGDX")]
        public string Ngdx { get; set; }
    }

    /// <summary>
    /// Groups the Lpd and EmbCmds blocks of the record.
    /// </summary>
    public class Trace
    {
        [JsonProperty("Lpd")]
        public Lpd Lpd { get; set; }

        [JsonProperty("EmbCmds")]
        public EmbCmds EmbCmds { get; set; }
    }

    /// <summary>
    /// Reuses the Commands and Parameters shapes of Cmd and adds page-range fields
    /// (StartPageOrigDoc, NumFollowingPages) and part numbering (Part of Parts).
    /// </summary>
    public class EmbCmds
    {
        [JsonProperty("Receiver")]
        public List<string> Receiver { get; set; }

        [JsonProperty("StartPageOrigDoc")]
        public long StartPageOrigDoc { get; set; }

        [JsonProperty("NumFollowingPages")]
        public long NumFollowingPages { get; set; }

        [JsonProperty("Pages")]
        public long Pages { get; set; }

        [JsonProperty("Part")]
        public long Part { get; set; }

        [JsonProperty("Parts")]
        public long Parts { get; set; }

        [JsonProperty("FullCommand")]
        public string FullCommand { get; set; }

        [JsonProperty("SubCommands")]
        public string SubCommands { get; set; }

        [JsonProperty("FoundCmds")]
        public List<string> FoundCmds { get; set; }

        [JsonProperty("Commands")]
        public Commands Commands { get; set; }

        [JsonProperty("Parameters")]
        public Parameters Parameters { get; set; }
    }

    /// <summary>
    /// Every field but PrintCmds is a string, so flags such as PrintBanner or UnlinkDataFile arrive
    /// unparsed.
    /// </summary>
    public class Lpd
    {
        [JsonProperty("BannerClass")]
        public string BannerClass { get; set; }

        [JsonProperty("Hostname")]
        public string Hostname { get; set; }

        [JsonProperty("Indent")]
        public string Indent { get; set; }

        [JsonProperty("JobName")]
        public string JobName { get; set; }

        [JsonProperty("PrintBanner")]
        public string PrintBanner { get; set; }

        [JsonProperty("MailWhenPrinted")]
        public string MailWhenPrinted { get; set; }

        [JsonProperty("SourceFileName")]
        public string SourceFileName { get; set; }

        [JsonProperty("UserID")]
        public string UserId { get; set; }

        [JsonProperty("SymbolicLink")]
        public string SymbolicLink { get; set; }

        [JsonProperty("Title")]
        public string Title { get; set; }

        [JsonProperty("UnlinkDataFile")]
        public string UnlinkDataFile { get; set; }

        [JsonProperty("WidthOfOutput")]
        public string WidthOfOutput { get; set; }

        [JsonProperty("TroffRFont")]
        public string TroffRFont { get; set; }

        [JsonProperty("TroffIFont")]
        public string TroffIFont { get; set; }

        [JsonProperty("TroffBFont")]
        public string TroffBFont { get; set; }

        [JsonProperty("TroffSFont")]
        public string TroffSFont { get; set; }

        [JsonProperty("PrintCmds")]
        public List<PrintCmd> PrintCmds { get; set; }
    }

    public class PrintCmd
    {
        /// <summary>
        /// Named PrintCmdPrintCmd because C# forbids a member with the same name as its enclosing
        /// class; the JSON key stays PrintCmd.
        /// </summary>
        [JsonProperty("PrintCmd")]
        public long PrintCmdPrintCmd { get; set; }

        [JsonProperty("Filename")]
        public string Filename { get; set; }
    }

    /// <summary>
    /// Recipients is a single string, unlike the Receiver lists in Cmd and EmbCmds;
    /// OriginalDocuments lists each source file with its page count.
    /// </summary>
    public class SysaRexInfo
    {
        [JsonProperty("CollectedDocument")]
        public long CollectedDocument { get; set; }

        [JsonProperty("Recipients")]
        public string Recipients { get; set; }

        [JsonProperty("SendTime")]
        public string SendTime { get; set; }

        [JsonProperty("CollectionGuid")]
        public string CollectionGuid { get; set; }

        [JsonProperty("OriginalDocuments")]
        public List<OriginalDocument> OriginalDocuments { get; set; }
    }

    public class OriginalDocument
    {
        [JsonProperty("FileName")]
        public string FileName { get; set; }

        [JsonProperty("Pages")]
        public long Pages { get; set; }
    }

    /// <summary>
    /// Unlike the other classes, these are nullable public fields rather than properties, which
    /// Newtonsoft still maps; a missing key leaves them null, and with NullValueHandling.Ignore a
    /// null one is left out when writing.
    /// </summary>
    public class JobResult
    {
        [JsonProperty("Status")]
        public int? Status;

        [JsonProperty("ErrorCode")]
        public int? ErrorCode;

        [JsonProperty("ErrorText")]
        public string ErrorText;
    }

    public static class Serialize
    {
        /// <summary>
        /// An extension method, so callers write job.ToJson(); it uses the same settings as
        /// FromJson, so a round trip is handled alike in both directions.
        /// </summary>
        public static string ToJson(this PrinterhubJob self) => JsonConvert.SerializeObject(self, Converter.Settings);
    }

    internal static class Converter
    {
        /// <summary>
        /// MetadataPropertyHandling.Ignore gives keys such as $type or $id no special meaning,
        /// DateParseHandling.None keeps date-like strings such as SendTime as strings, and
        /// NullValueHandling.Ignore drops null members when writing. The IsoDateTimeConverter
        /// applies to DateTime values and reads ISO text without an offset as UTC.
        /// </summary>
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            NullValueHandling = NullValueHandling.Ignore,
            Converters =
            {
                new IsoDateTimeConverter { DateTimeStyles = DateTimeStyles.AssumeUniversal }
            },
        };
    }

    /// <summary>
    /// Converts long and long? values that JSON carries as strings: reading "42" yields 42L, and
    /// writing 42L yields "42".
    /// </summary>
    internal class ParseStringConverter : JsonConverter
    {
        public override bool CanConvert(Type t) => t == typeof(long) || t == typeof(long?);

        public override object ReadJson(JsonReader reader, Type t, object existingValue, JsonSerializer serializer)
        {
            // A JSON null maps to null, which only a long? target can hold.
            if (reader.TokenType == JsonToken.Null) return null;
            // The token is read as a string and then parsed, so text such as "abc" or
            // "99999999999999999999" (too large for a long) fails TryParse and throws.
            var value = serializer.Deserialize<string>(reader);
            long l;
            if (Int64.TryParse(value, out l))
            {
                return l;
            }
            throw new Exception("Cannot unmarshal type long");
        }

        public override void WriteJson(JsonWriter writer, object untypedValue, JsonSerializer serializer)
        {
            // A null value is written as a JSON null rather than as a string.
            if (untypedValue == null)
            {
                serializer.Serialize(writer, null);
                return;
            }
            var value = (long)untypedValue;
            // Writes the number as a string token, matching the form ReadJson accepts.
            serializer.Serialize(writer, value.ToString());
            return;
        }

        /// <summary>
        /// The converter holds no state, so one shared instance serves every use.
        /// </summary>
        public static readonly ParseStringConverter Singleton = new ParseStringConverter();
    }
}
