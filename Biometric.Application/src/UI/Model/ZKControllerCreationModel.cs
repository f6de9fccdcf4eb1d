/*
 * Backs a form for adding a ZK controller from a title and a working mode. It sends these as a DTO
 * to a creator service and turns the result into a success flag and a localized status message.
 * The model disposes the creator it was given, so that creator's lifetime ends with the model. No
 * property raises change notices, so the view sees the outcome only when it reads it again.
 */
using Biometric.Application.Core.Biometric.Controllers;
using Biometric.Application.Core.DTOs;
using Biometric.Application.Core.Entity.Models;
using Biometric.Application.UI.Resources;
using System.Linq;

namespace Biometric.Application.UI.Model
{
    public sealed class ZKControllerCreationModel : IDisposable
    {
        private readonly ZKControllerCreator _controllerCreator;
        private readonly ILocalizationProvider _localizationProvider;

        public string ControllerTitle { get; set; }
        public string? Message { get; set; }
        public bool? IsSuccessful { get; set; }
        /// <summary>
        /// MultiControl is left out of the choices, and the list is rebuilt on each read.
        /// </summary>
        public IEnumerable<WorkingMode> WorkingModes => ((WorkingMode[])Enum.GetValues(typeof(WorkingMode))).Where(wm => wm != WorkingMode.MultiControl);
        public WorkingMode SelectedWorkingMode { get; set; }      

        public ZKControllerCreationModel(ZKControllerCreator controllerCreator,
            ILocalizationProvider localizationProvider)
        {
            _controllerCreator = controllerCreator;
            _localizationProvider = localizationProvider;
            // Default is preselected, while the title stays null until the view sets it.
            SelectedWorkingMode = WorkingMode.Default;
        }

        public async Task CreateController()
        {
            CreateZKControllerDto zkControllerDto = new()
            {
                Title = ControllerTitle,
                WorkingMode = SelectedWorkingMode,
            };
            // Only the title and working mode are sent, because this form takes no connection
            // details.
            var result = await _controllerCreator.CreateController(zkControllerDto);
            IsSuccessful = result.IsSuccessful;
            Message = _localizationProvider.GetResourceByStatusCode(result.Status);
        }

        public void Dispose()
        {
            _controllerCreator.Dispose();
        }
    }
}
