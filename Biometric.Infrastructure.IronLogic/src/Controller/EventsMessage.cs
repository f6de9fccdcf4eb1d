/*
 * Message whose events array deserializes into a list of EventNode, alongside the inherited id and
 * operation.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Biometric.Infrastructure.IronLogic.Models.Controller
{
    public class EventsMessage : Message
    {
        [JsonProperty("events")]
        public List<EventNode> Events { get; set; }
    }
}
