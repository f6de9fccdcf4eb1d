/*
 * Maps the person search reply. SearchResult wraps UserInfoSearch, which carries the search
 * identifier, a status string, match counts and an array of UserInfoEmpl records. Each record
 * holds identity, door rights, per-door RightPlanSearch entries, counts of bound cards,
 * fingerprints and faces, and PersonInfoExtends values. Unlike the request-side UserInfo, its
 * Valid period is typed as DateTime, so the reply's begin and end times are parsed when the reply
 * is read.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Biometric.DeviceClient.Models
{
    public class PersonInfoExtend
    {
        [JsonProperty("value")]
        public string? Value { get; set; }
    }

    /// <summary>
    /// Has the same shape as RightPlan on the request side, but is a separate type used for reply
    /// data.
    /// </summary>
    public class RightPlanSearch
    {
        [JsonProperty("doorNo")]
        public int DoorNo { get; set; }

        [JsonProperty("planTemplateNo")]
        public string? PlanTemplateNo { get; set; }
    }

    public class SearchResult
    {
        [JsonProperty("UserInfoSearch")]
        public UserInfoSearch? UserInfoSearch { get; set; }
    }

    public class UserInfoEmpl
    {
        [JsonProperty("employeeNo")]
        public string? EmployeeNo { get; set; }

        [JsonProperty("name")]
        public string? Name { get; set; }

        [JsonProperty("userType")]
        public string? UserType { get; set; }

        [JsonProperty("closeDelayEnabled")]
        public bool CloseDelayEnabled { get; set; }

        [JsonProperty("Valid")]
        public ValidSearch? Valid { get; set; }

        [JsonProperty("belongGroup")]
        public string? BelongGroup { get; set; }

        [JsonProperty("password")]
        public string? Password { get; set; }

        [JsonProperty("doorRight")]
        public string? DoorRight { get; set; }

        [JsonProperty("RightPlan")]
        public RightPlanSearch[]? RightPlan { get; set; }

        [JsonProperty("maxOpenDoorTime")]
        public int MaxOpenDoorTime { get; set; }

        [JsonProperty("openDoorTime")]
        public int OpenDoorTime { get; set; }

        /// <summary>
        /// RoomNumber and FloorNumber are ints, so a non-numeric value in the reply makes
        /// deserialization fail.
        /// </summary>
        [JsonProperty("roomNumber")]
        public int RoomNumber { get; set; }

        [JsonProperty("floorNumber")]
        public int FloorNumber { get; set; }

        [JsonProperty("localUIRight")]
        public bool LocalUIRight { get; set; }

        [JsonProperty("gender")]
        public string? Gender { get; set; }

        [JsonProperty("numOfCard")]
        public int NumOfCard { get; set; }

        [JsonProperty("numOfFP")]
        public int NumOfFP { get; set; }

        [JsonProperty("numOfFace")]
        public int NumOfFace { get; set; }

        /// <summary>
        /// Holds extra per-person values, each wrapped as {"value": ...}, in the order the reply
        /// lists them.
        /// </summary>
        [JsonProperty("PersonInfoExtends")]
        public List<PersonInfoExtend>? PersonInfoExtends { get; set; }
    }

    public class UserInfoSearch
    {
        [JsonProperty("searchID")]
        public string? SearchID { get; set; }

        [JsonProperty("responseStatusStrg")]
        public string? ResponseStatusStrg { get; set; }

        [JsonProperty("numOfMatches")]
        public int NumOfMatches { get; set; }

        [JsonProperty("totalMatches")]
        public int TotalMatches { get; set; }

        /// <summary>
        /// This is null when the reply has no UserInfo key.
        /// </summary>
        [JsonProperty("UserInfo")]
        public UserInfoEmpl[]? UserInfo { get; set; }
    }

    public class ValidSearch
    {
        [JsonProperty("enable")]
        public bool Enable { get; set; }

        /// <summary>
        /// A missing key leaves DateTime.MinValue, and text Json.NET cannot read as a date throws
        /// during deserialization.
        /// </summary>
        [JsonProperty("beginTime")]
        public DateTime BeginTime { get; set; }

        [JsonProperty("endTime")]
        public DateTime EndTime { get; set; }

        [JsonProperty("timeType")]
        public string? TimeType { get; set; }
    }
}
