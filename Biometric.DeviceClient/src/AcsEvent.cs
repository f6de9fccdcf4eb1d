/*
 * Defines the JSON shapes for an access-event search. AcsEvent wraps an AcsEventCond query, which
 * holds a search identifier, a result offset, a page size, a time range and optional filters.
 * AcsEventResponse wraps the AcsEventInfo reply, which holds match counts, a status string and an
 * InfoList list with one entry per returned event. Fields missing from a reply keep their
 * defaults: 0 for ints and null for strings and the list.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System;


namespace Biometric.DeviceClient.Models
{
    public class AcsEvent
    {
        [JsonProperty("AcsEventCond")]
        public AcsEventCond AcsEventCond;
    }

    public class AcsEventCond
    {
        [JsonProperty("searchID")]
        public string SearchID;
        [JsonProperty("searchResultPosition")]
        public int SearchResultPosition;
        [JsonProperty("maxResults")]
        public int MaxResults;
        /// <summary>
        /// Major is a non-nullable int, so Json.NET writes it as 0 when it is not set, unless the
        /// serializer is configured to skip default values.
        /// </summary>
        [JsonProperty("major")] // optional
        public int Major;
        [JsonProperty("minor")] // optional
        public int Minor;
        /// <summary>
        /// StartTime and EndTime are sent exactly as given, because no date formatting is applied
        /// to these strings here.
        /// </summary>
        [JsonProperty("startTime")]
        public string StartTime;
        [JsonProperty("endTime")]
        public string EndTime;
        /// <summary>
        /// Under Json.NET's default settings, a null CardNo is written as "cardNo": null rather
        /// than being left out.
        /// </summary>
        [JsonProperty("cardNo")] // optional
        public string CardNo;
    }

    public class AcsEventResponse
    {
        [JsonProperty("AcsEvent")]
        public AcsEventInfo AcsEvent;
    }

    public class AcsEventInfo
    {
        [JsonProperty("searchID")]
        public string SearchID;
        [JsonProperty("totalMatches")]
        public int TotalMatches;
        [JsonProperty("responseStatusStrg")]
        public string ResponseStatusStrg;
        [JsonProperty("numOfMatches")]
        public int NumOfMatches;
        /// <summary>
        /// This list is null rather than empty when the reply has no InfoList key.
        /// </summary>
        [JsonProperty("InfoList")]
        public List<InfoList> InfoList;
    }

    public class InfoList
    {
        [JsonProperty("major")] // int
        public int Major;
        [JsonProperty("minor")] // int
        public int Minor;
        /// <summary>
        /// Json.NET parses the reply's time text into a DateTime, and text it cannot read as a date
        /// makes deserialization throw.
        /// </summary>
        [JsonProperty("time")]
        public DateTime Time;
        [JsonProperty("cardNo")] // string
        public string CardNo;
        [JsonProperty("cardType")] // int
        public int CardType;
        [JsonProperty("name")] // string
        public string Name;
        [JsonProperty("cardReaderNo")] // int
        public int CardReaderNo;
        [JsonProperty("doorNo")]
        public int DoorNo;
        [JsonProperty("employeeNoString")] // string
        public string EmployeeNoString;
        [JsonProperty("type")] // int
        public int Type;
        [JsonProperty("serialNo")] // int
        public int SerialNo;
        [JsonProperty("userType")] // string
        public string UserType;
        [JsonProperty("currentVerifyMode")] // string
        public string CurrentVerifyMode;
        [JsonProperty("attendanceStatus")] // string
        public string AttendanceStatus;
        [JsonProperty("label")] // string
        public string Label;
        [JsonProperty("mask")] // string
        public string Mask;
        [JsonProperty("pictureURL")] // string
        public string PictureURL;
        [JsonProperty("picturesNumber")] // int
        public int PicturesNumber;
    }
}
