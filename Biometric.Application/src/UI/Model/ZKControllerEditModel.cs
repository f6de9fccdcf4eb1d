/*
 * Edits an existing ZK controller's title and working mode. The constructor copies both from the
 * controller into editable fields, and SaveChanges sends the edited values, with the stored
 * controller, to an editor service resolved from the static service provider. The result becomes a
 * success flag and a localized status message, neither of which raises a change notice.
 */
using Biometric.Application.Core.Biometric.Controllers.Services;
using Biometric.Application.Core.DTOs;
using Biometric.Application.Core.Entity.Models;
using Biometric.Application.UI.Resources;
using Microsoft.Extensions.Logging;
using System.Linq;

namespace Biometric.Application.UI.Model
{
    public sealed class ZKControllerEditModel
    {
        private readonly ILogger<ZKControllerEditModel> _logger;
        private readonly ILocalizationProvider _localizationProvider;
        private readonly ZKControllerEditor _controllerEditor;
        /// <summary>
        /// Kept so that SaveChanges can hand the editor the stored record to update.
        /// </summary>
        private Controller _controller;

        public string ControllerTitle { get; set; }
        public string? Message { get; set; }
        public bool? IsSuccessful { get; set; }
        public IEnumerable<WorkingMode> WorkingModes => ((WorkingMode[])Enum.GetValues(typeof(WorkingMode))).Where(wm => wm != WorkingMode.MultiControl);
        public WorkingMode SelectedWorkingMode { get; set; }


        public ZKControllerEditModel(Controller controller)
        {
            _logger = ServiceProvider.GetService<ILogger<ZKControllerEditModel>>();
            _localizationProvider = ServiceProvider.GetService<ILocalizationProvider>();
            _controllerEditor = ServiceProvider.GetService<ZKControllerEditor>();

            _controller = controller;

            ControllerTitle = controller.Title;
            SelectedWorkingMode = controller.WorkingMode;
        }

        public async Task SaveChanges()
        {
            // The creation DTO is reused for edits. It carries only the title and working mode, so
            // any other controller data is left to the editor and the stored record.
            CreateZKControllerDto zkControllerDto = new()
            {
                Title = ControllerTitle,
                WorkingMode = SelectedWorkingMode,
            };

            var result = await _controllerEditor.SaveChanges(zkControllerDto, _controller);
            // The flag is null before the first save; afterwards it holds the editor's result.
            IsSuccessful = result.IsSuccessful;
            Message = _localizationProvider.GetResourceByStatusCode(result.Status);
        }
    }
}
