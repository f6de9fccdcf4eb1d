/*
 * Keeps the fields of a new IronLogic controller in properties that raise change notices, and on
 * save packs them into a create command sent through the mediator. The constructor sets the start
 * values, the view binds to the properties, and SaveCommand starts the save. Status goes to
 * Running for the length of a save and back to Stopped. IsSuccessful and Message carry the outcome
 * or the exception text back to the form.
 */
using Biometric.Application.Requests.Controllers.Command.CreateIronLogicController;
using Biometric.UI.Common;
using Biometric.UI.Common.ViewModel;
using Biometric.UI.Interfaces;
using MediatR;
using System.Windows.Input;
using System.Threading.Tasks;
using Biometric.Core.Models;
using System;
using Biometric.Application.Requests.Controllers.Request;
using Biometric.Application.Models;
using Biometric.Core.Enums;
using Newtonsoft.Json;
using System.Net.NetworkInformation;
using Biometric.Application.Requests.ControllerGroups.Request.GetControllerGropList;
using Biometric.Application.UI.Extensions;

namespace Biometric.Application.UI.ViewModel
{
    /// <summary>
    /// View model for adding an IronLogic controller. The form is prefilled with default values.
    /// </summary>
    public class IronlogicControllerCreationViewModel: DisposableViewModelBase
    {
        private readonly ILocalizationProvider _localizationProvider;
        private readonly IMediator _mediator;

        /// <summary>
        /// The constructor never assigns Status, so it holds the enum's default value until the
        /// first save sets Running.
        /// </summary>
        private CommandStatus _status;
        private string _message;
        /// <summary>
        /// Null until a save completes, then true or false. This keeps "not yet tried" apart from a
        /// failed save.
        /// </summary>
        private bool? _isSuccessful;

        private string _password;
        private string _login;
        private string _controllerAddress;
        private string _controllerTitle;
        /// <summary>
        /// Nullable. A field the user clears becomes null and is passed to the command as is.
        /// </summary>
        private int? _period;
        private string _serverAddress;
        private int? _timeout;
        private bool _isFineTuningEnabled;
        private int? _serverPort;
        private ControllerSettingsFilterType _selectedFilter;

        /// <summary>
        /// Each setter raises PropertyChanged on every assignment, even when the value has not
        /// changed.
        /// </summary>
        public string ControllerTitle
        {
            get => _controllerTitle;
            set
            {
                _controllerTitle = value;
                OnPropertyChanged(nameof(ControllerTitle));
            }
        }

        public string ControllerAddress
        {
            get => _controllerAddress;
            set
            {
                _controllerAddress = value;
                OnPropertyChanged(nameof(ControllerAddress));
            }
        }

        public string Login
        {
            get => _login;
            set
            {
                _login = value;
                OnPropertyChanged(nameof(Login));
            }
        }

        public string Password
        {
            get => _password;
            set
            {
                _password = value;
                OnPropertyChanged(nameof(Password));
            }
        }

        public int? Period
        {
            get => _period;
            set
            {
                _period = value;
                OnPropertyChanged(nameof(Period));
            }
        }

        public string Message
        {
            get => _message;
            set
            {
                _message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        public bool? IsSuccessful
        {
            get => _isSuccessful;
            set
            {
                _isSuccessful = value;
                OnPropertyChanged(nameof(IsSuccessful));
            }
        }

        public string ServerAddress
        {
            get => _serverAddress;
            set
            {
                _serverAddress = value;
                OnPropertyChanged(nameof(ServerAddress));
            }
        }

        public int? ServerPort
        {
            get => _serverPort;
            set
            {
                _serverPort = value;
                OnPropertyChanged(nameof(ServerPort));
            }
        }

        public int? Timeout
        {
            get => _timeout;
            set
            {
                _timeout = value;
                OnPropertyChanged(nameof(Timeout));
            }
        }

        public bool IsFineTuningEnabled
        {
            get => _isFineTuningEnabled;
            set
            {
                _isFineTuningEnabled = value;
                OnPropertyChanged(nameof(IsFineTuningEnabled));
            }
        }

        public CommandStatus Status
        {
            get => _status;
            set
            {
                _status = value;
                OnPropertyChanged(nameof(Status));
            }
        }

        public ControllerSettingsFilterType SelectedFilter
        {
            get => _selectedFilter;
            set
            {
                _selectedFilter = value;
                OnPropertyChanged(nameof(SelectedFilter));
            }
        }

        public ICommand SaveCommand { get; }

        public IronlogicControllerCreationViewModel(ILocalizationProvider localizationProvider, IMediator mediator)
        {
            _localizationProvider = localizationProvider;
            _mediator = mediator;

            // Created after the mediator and localization provider are stored, though the command
            // only uses them later, when the view runs it.
            SaveCommand = new RelayCommand(ExecuteSaveCommand);
            
            // Defaults shown in the new form: Period and Timeout are 10, and the server port is
            // 8000. The server address and port are sent only when fine tuning is enabled.
            IsFineTuningEnabled = false;
            Login = "z5rweb";
            Period = 10;
            Timeout = 10;
            ServerAddress = "192.168.0.10";
            ServerPort = 8000;
        }

        /// <summary>
        /// async void: a failed send is shown as an unsuccessful result with its message, and Status
        /// returns to Stopped.
        /// </summary>
        private async void ExecuteSaveCommand(object obj)
        {
            // Set on the calling thread before any work starts, so the view sees Running at once.
            Status = CommandStatus.Running;

            // The result properties are set on a worker thread, and change notices are raised from
            // that thread.
            try
            {
            await Task.Run(async () =>
            {
                // Every property is read on the worker thread when the command is built. An edit
                // made after this point is not in the sent command.
                var command = new CreateIronLogicControllerCommand()
                {
                    Title = ControllerTitle,
                    Address = ControllerAddress,
                    Login = Login,
                    Password = Password,
                    Timeout = Timeout,
                    Period = Period,
                    IsFineTuningEnabled = IsFineTuningEnabled,
                    ServerAddress = IsFineTuningEnabled ? ServerAddress : null,
                    ServerPort = IsFineTuningEnabled ? ServerPort : null,
                };

                // The handler's result has a Status code, which is turned into localized text for
                // Message.
                var result = await _mediator.Send(command);
                IsSuccessful = result.IsSuccessful;
                Message = _localizationProvider.GetResourceByStatusCode(result.Status);
                // Stopped is set last, after IsSuccessful and Message, so a view that reacts to
                // Stopped already sees the outcome.
                Status = CommandStatus.Stopped;
            });
            }
            catch (Exception ex)
            {
                // Reached when the awaited task faults, for example from Send or from
                // GetResourceByStatusCode inside it. The exception text is shown as is and is not
                // localized.
                IsSuccessful = false;
                Message = ex.Message;
                Status = CommandStatus.Stopped;
            }
        }

        /// <summary>
        /// The class attaches no event handlers and holds no disposable fields, so there is nothing
        /// to release.
        /// </summary>
        public override void Dispose()
        {
        }
    }
}
