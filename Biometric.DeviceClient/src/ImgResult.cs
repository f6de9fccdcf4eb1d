/*
 * Holds the face-library types. Img is a face search query with an offset, a page size, a library
 * type and library and face IDs. MatchList is one matched face with its ID, image URL and model
 * data string. ImgResult is the reply, which carries status codes alongside the match counts and
 * the match list.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Biometric.DeviceClient.Models
{
    public class Img
    {
        [JsonProperty("searchResultPosition")]
        public int SearchResultPosition { get; set; }

        [JsonProperty("maxResults")]
        public int MaxResults { get; set; }

        [JsonProperty("faceLibType")]
        public string? FaceLibType { get; set; }

        [JsonProperty("FDID")]
        public string? FDID { get; set; }

        [JsonProperty("FPID")]
        public string? FPID { get; set; }
    }

    public class MatchList
    {
        [JsonProperty("FPID")]
        public string? FPID { get; set; }

        [JsonProperty("faceURL")]
        public string? FaceURL { get; set; }

        [JsonProperty("modelData")]
        public string? ModelData { get; set; }
    }

    public class ImgResult
    {
        [JsonProperty("statusCode")]
        public int StatusCode { get; set; }

        [JsonProperty("statusString")]
        public string? StatusString { get; set; }

        /// <summary>
        /// This is held as a string, unlike the numeric statusCode, so Json.NET also reads a
        /// numeric token here into text.
        /// </summary>
        [JsonProperty("subStatusCode")]
        public string? SubStatusCode { get; set; }

        [JsonProperty("responseStatusStrg")]
        public string? ResponseStatusStrg { get; set; }

        [JsonProperty("numOfMatches")]
        public int NumOfMatches { get; set; }        

        [JsonProperty("totalMatches")]
        public int TotalMatches { get; set; }

        /// <summary>
        /// This is null rather than empty when the reply has no MatchList key.
        /// </summary>
        [JsonProperty("MatchList")]
        public List<MatchList>? MatchList { get; set; }
    }
}
