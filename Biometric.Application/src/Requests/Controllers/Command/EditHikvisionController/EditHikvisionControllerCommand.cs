/*
 * A MediatR request carrying the editable settings of a Hikvision controller, answered with a
 * ControllerEditCommandResult. It covers addressing and credentials, working mode and group,
 * custom buttons, an optional server address, port and timeout, and event storage and recognition
 * intervals. It holds no logic of its own.
 */
using Biometric.ApiClient;
using Biometric.Application.Models;
using Biometric.Application.Notifications;
using Biometric.Application.Notifications.Events;
using Biometric.Application.Notifications.Events.Common;
using Biometric.Core.Enums;
using Biometric.Core.Interfaces;
using Biometric.Core.Interfaces.EventProcessors;
using Biometric.Core.Interfaces.Repositories;
using MediatR;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Biometric.Application.Requests.Controllers.Command.EditHikvisionController
{
    public class EditHikvisionControllerCommand : IRequest<ControllerEditCommandResult>
    {
        public int ControllerInternalId { get; set; }
        public string Title { get; set; }
        public string Address { get; set; }
        public int WebPort { get; set; }
        public int ApiPort { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Only code in the same assembly can set this, so outside callers cannot choose the
        /// working mode through this request.
        /// </summary>
        public WorkingMode WorkingMode { get; internal set; }
        public int? ControllerGroupId { get; set; }
        public bool IsCustomButtonsEnabled { get; set; }
        /// <summary>
        /// Each entry pairs a button name with the ControllerEventActionType it triggers, and
        /// entries are read by tuple element name.
        /// </summary>
        public IReadOnlyList<(string ButtonName, ControllerEventActionType Action)> Buttons { get; set; }
        /// <summary>
        /// Like WorkingMode, this has an internal setter, so only code in the same assembly can
        /// turn fine tuning on.
        /// </summary>
        public bool IsFineTuningEnabled { get; internal set; }
        public string ServerAddress { get; set; }
        public int? ServerPort { get; set; }
        public int? Timeout { get; set; }
        public HikvisionEventStorageMode StorageMode { get; set; }
        public int EventStoragePeriod { get; set; }
        public int RecognitionInterval { get; set; }
        public int InependentSwipeInterval { get; set; }
        public bool IsSendAddressEnabled { get; set; }
    }
}
