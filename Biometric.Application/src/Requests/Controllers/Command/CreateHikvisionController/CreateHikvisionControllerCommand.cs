/*
 * Carries the settings for creating a Hikvision controller as a MediatR request, answered with a
 * ControllerEditCommandResult. Its properties are grouped into connection, buttons, fine tuning,
 * recognition and image sending.
 */
using Biometric.Application.Models;
using Biometric.Core.Enums;
using MediatR;
using System.Collections.Generic;

namespace Biometric.Application.Requests.Controllers.Command.CreateHikvisionController
{
    public class CreateHikvisionControllerCommand : IRequest<ControllerEditCommandResult>
    {
        public string? Title { get; set; }
        public string? Address { get; set; }
        public int WebPort { get; set; }
        public int ApiPort { get; set; }
        public string? Login { get; set; }
        public string? Password { get; set; }
        /// <summary>
        /// Code outside this assembly can read the working mode but cannot assign it.
        /// </summary>
        public WorkingMode WorkingMode { get; internal set; }
        public int? ControllerGroupId { get; set; }

        // === Кнопки ===
        public bool IsCustomButtonsEnabled { get; set; }
        /// <summary>
        /// Each entry pairs a key with the action it triggers. The list may be null.
        /// </summary>
        public IReadOnlyList<(string Key, ControllerEventActionType Action)>? Buttons { get; set; }

        // === Точная настройка ===
        public bool IsFineTuningEnabled { get; internal set; }
        /// <summary>
        /// These three are nullable, so an unset server address, port or timeout stays apart from
        /// an empty string or zero.
        /// </summary>
        public string? ServerAddress { get; set; }
        public int? ServerPort { get; set; }
        public int? Timeout { get; set; }
        public HikvisionEventStorageMode StorageMode { get; set; }
        public int EventStoragePeriod { get; set; }

        // === Распознавание ===
        public int RecognitionInterval { get; set; }
        public int InependentSwipeInterval { get; set; }

        // === Отправка изображений ===
        // Unset, the terminal is sent the notification host, as the client and the edit screen take it.
        public bool IsSendAddressEnabled { get; set; } = true;
    }
}
