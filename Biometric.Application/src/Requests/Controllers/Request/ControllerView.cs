/*
 * Builds a flat copy of a stored controller that the edit screen fills from, with the settings
 * kept as their raw JSON text.
 */
using Biometric.Core.Enums;
using Biometric.Core.Models;

namespace Biometric.Application.Requests.Controllers.Request
{
    /// <summary>
    /// A stored controller as its edit screen fills from it.
    /// </summary>
    public class ControllerView
    {
        public int InternalId { get; set; }
        public string? Title { get; set; }
        /// <summary>
        /// Holds the serialised connection properties unchanged; "{}" is only the value of a view
        /// that was not made by From.
        /// </summary>
        public string Settings { get; set; } = "{}";
        public ControllerModelEnum ControllerModel { get; set; }
        public WorkingMode WorkingMode { get; set; }
        public int? ControllerGroupId { get; set; }

        /// <summary>
        /// ControllerGroupId is null when the controller has no group.
        /// </summary>
        public static ControllerView From(Controller controller) => new()
        {
            InternalId = controller.InternalId,
            Title = controller.Title,
            Settings = controller.Settings,
            ControllerModel = controller.ControllerModel,
            WorkingMode = controller.WorkingMode,
            ControllerGroupId = controller.ControllerGroup?.Id
        };
    }
}
