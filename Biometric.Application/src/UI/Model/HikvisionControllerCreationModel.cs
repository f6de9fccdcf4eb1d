/*
 * Backs a form for adding a Hikvision controller. The view binds the connection fields, a working
 * mode and a create command, and the model sends these values as a MediatR request. The result is
 * logged as JSON, then stored as a success flag and a localized status message. Only Message
 * raises a change notice, through the base class, so the view learns from it that an attempt has
 * finished.
 */
using Biometric.Application.Requests.Controllers.Command.CreateHikvisionController;
using Biometric.Application.UI.Extensions;
using Biometric.Core.Enums;
using Biometric.UI.Common;
using Biometric.UI.Interfaces;
using MediatR;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.Linq;
using System.Windows.Input;

namespace Biometric.Application.UI.Model
{
    public sealed class HikvisionControllerCreationModel : PropertyChangedNotificator
    {
        private readonly ILogger<HikvisionControllerCreationModel> _logger;
        private readonly IMediator _mediator;
        private readonly ILocalizationProvider _localizationProvider;
        private string? _message;

        public string ControllerTitle { get; set; }
        public string ControllerAddress { get; set; }
        public int WebPort { get; set; }
        public int ApiPort { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Every working mode except MultiControl is offered, and the array is rebuilt on each
        /// read.
        /// </summary>
        public IEnumerable<WorkingMode> WorkingModes => ((WorkingMode[])Enum.GetValues(typeof(WorkingMode))).Where(wm => wm != WorkingMode.MultiControl);
        public WorkingMode SelectedWorkingMode { get; set; }
        public string? Message
        {
            get => _message;
            set
            {
                _message = value;
                OnPropertyChanged(nameof(Message));
            }
        }
        /// <summary>
        /// It stays null until the first attempt, so the view can tell "not tried yet" apart from
        /// success and failure.
        /// </summary>
        public bool? IsSuccessful { get; set; }
        /// <summary>
        /// A new command object is built on each read of the property, and its parameter is
        /// ignored.
        /// </summary>
        public ICommand CreateCommand => new AsyncRelayCommand<object>(_ => CreateController());

        public HikvisionControllerCreationModel(ILogger<HikvisionControllerCreationModel> logger, ILocalizationProvider localizationProvider,
            IMediator mediator)
        {
            _logger = logger;
            _mediator = mediator;
            _localizationProvider = localizationProvider;

            // Address, title and password get no default and stay null until the view sets them.
            WebPort = 80;
            ApiPort = 8000;
            Login = "admin";
            SelectedWorkingMode = WorkingMode.Default;
        }

        /// <summary>
        /// Sends the form values with the create command and turns the returned status into a localized
        /// message for the view.
        /// </summary>
        public async Task CreateController()
        {
            CreateHikvisionControllerCommand hikvisionControllerDto = new()
            {
                Title = ControllerTitle,
                Address = ControllerAddress,
                ApiPort = ApiPort,
                WebPort = WebPort,
                Login = Login,
                Password = Password,
                WorkingMode = SelectedWorkingMode,
            };
            var result = await _mediator.Send(hikvisionControllerDto);
            _logger.LogInformation(JsonConvert.SerializeObject(result));
            // This is set before Message, whose setter raises the only change notice, so a handler
            // reacting to that notice reads the new flag.
            IsSuccessful = result.IsSuccessful;
            // The status code picks the text, so the view shows a localized message instead of the
            // raw status.
            Message = _localizationProvider.GetResourceByStatusCode(result.Status);
        }
    }
}
