/*
 * Edits an existing Hikvision controller. The constructor unpacks the controller's JSON settings
 * into editable fields, and SaveChanges sends the edited values, together with the stored
 * controller, to an editor service. The editor's result becomes a success flag and a localized
 * status message. No property raises change notices, so the view sees Message and IsSuccessful
 * only when it reads them again. The services come from the static service provider, not from the
 * constructor.
 */
using Biometric.Application.Core.Biometric.Controllers;
using Biometric.Application.Core.Biometric.Controllers.Services;
using Biometric.Application.Core.DTOs;
using Biometric.Application.Core.Entity.Models;
using Biometric.Application.UI.Resources;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.Linq;

namespace Biometric.Application.UI.Model
{
    public sealed class HikvisionControllerEditModel
    {
        private readonly ILogger<HikvisionControllerEditModel> _logger;
        private readonly HikvisionControllerEditor _controllerEditor;
        private readonly ILocalizationProvider _localizationProvider;

        /// <summary>
        /// Kept so that SaveChanges can hand the editor the stored record alongside the edited
        /// values.
        /// </summary>
        private Controller _controller;
        public string ControllerTitle { get; set; }
        public string ControllerAddress { get; set; }
        public int WebPort { get; set; }
        public int ApiPort { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public IEnumerable<WorkingMode> WorkingModes => ((WorkingMode[])Enum.GetValues(typeof(WorkingMode))).Where(wm => wm != WorkingMode.MultiControl);
        public WorkingMode SelectedWorkingMode { get; set; }
        public string? Message { get; set; }
        public bool? IsSuccessful { get; set; }

        public HikvisionControllerEditModel(Controller controller)
        {
            _logger = ServiceProvider.GetService<ILogger<HikvisionControllerEditModel>>();
            _localizationProvider = ServiceProvider.GetService<ILocalizationProvider>();
            _controllerEditor = ServiceProvider.GetService<HikvisionControllerEditor>();

            _controller = controller;
            // Settings holds the connection as JSON. Its Ip fills the address field and its ports,
            // login and password fill the matching fields; for example, a stored WebPort of 80
            // shows as 80 in the form.
            var hikControllerConnection = JsonConvert.DeserializeObject<HikvisionControllerConnectionProperties>(controller.Settings);

            ControllerTitle = controller.Title;
            ControllerAddress = hikControllerConnection.Ip;
            WebPort = hikControllerConnection.WebPort;
            ApiPort = hikControllerConnection.ApiPort;
            Login = hikControllerConnection.Login;
            Password = hikControllerConnection.Password;
            // The title and working mode come from the controller record itself, not from the JSON
            // settings.
            SelectedWorkingMode = controller.WorkingMode;
        }

        public async Task SaveChanges()
        {
            // The creation DTO also carries the edits, and the editor receives it together with
            // the stored controller it should change.
            CreateHikvisionControllerDto hikvisionControllerDto = new()
            {
                Address = ControllerAddress,
                Title = ControllerTitle,
                ApiPort = ApiPort,
                WebPort = WebPort,
                Login = Login,
                Password = Password,
                WorkingMode = SelectedWorkingMode,
            };

            var result = await _controllerEditor.SaveChanges(hikvisionControllerDto, _controller);
            IsSuccessful = result.IsSuccessful;
            Message = _localizationProvider.GetResourceByStatusCode(result.Status);
        }
    }
}
