/*
 * Holds the editable form state for one IronLogic controller and sends the edits through MediatR.
 * SetController checks the controller model, reads the JSON settings with Newtonsoft.Json and
 * fills the bound properties. Each property setter raises a change notice for the view.
 * SaveCommand copies those properties into an EditIronLogicControllerCommand, sends it from a pool
 * thread, then writes back IsSuccessful, a localized Message and Status. SetController is expected
 * to run before a save, since the command reads Controller.InternalId.
 */
using System.Windows.Input;
using Biometric.Application.Models;
using Biometric.Application.Requests.Controllers.Command;
using Biometric.Application.Requests.Controllers.Command.EditIronLogicController;
using Biometric.Application.Requests.Controllers.Request;
using Biometric.Application.UI.Extensions;
using Biometric.Core.Enums;
using Biometric.UI.Common;
using Biometric.UI.Common.ViewModel;
using Biometric.UI.Interfaces;
using MediatR;
using Newtonsoft.Json;

namespace Biometric.Application.UI.ViewModel;

public class IronlogicControllerEditViewModel : DisposableViewModelBase
{
    /// <summary>
    /// Turns the status code of a command result into display text after a save.
    /// </summary>
    private readonly ILocalizationProvider _localizationProvider;
    /// <summary>
    /// Dispatches the edit command to its handler.
    /// </summary>
    private readonly IMediator _mediator;
    private CommandStatus _status;
    private string _message;
    private bool? _isSuccessful;
    private string _password;

    private string _login;
    private string _controllerAddress;
    private string _controllerTitle;
    private int? _period;
    private string _serverAddress;
    private int? _timeout;
    private int? _serverPort;
    private bool _isFineTuningEnabled;
    private ControllerSettingsFilterType _selectedFilter;

    /// <summary>
    /// Set only by SetController. Its InternalId tells the handler which stored controller to
    /// update.
    /// </summary>
    public ControllerView Controller { get; private set; }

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

    /// <summary>
    /// Declared with new, so it hides the base class's Status. Code that sees this object as the
    /// base type reads the base member, not this one.
    /// </summary>
    public new CommandStatus Status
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

    /// <summary>
    /// Created once in the constructor and bound to ExecuteSaveCommand.
    /// </summary>
    public ICommand SaveCommand { get; }

    public IronlogicControllerEditViewModel(ILocalizationProvider localizationProvider, IMediator mediator)
    {
        _localizationProvider = localizationProvider;
        _mediator = mediator;
        // Fine tuning starts off until SetController loads the stored flag.
        IsFineTuningEnabled = false;
        SaveCommand = new RelayCommand(ExecuteSaveCommand);
    }

    public void SetController(ControllerView controller)
    {
        // Rejects any controller whose model is not IronLogic before its settings are parsed, so
        // settings of another model are never read as IronLogic properties.
        if (controller.ControllerModel != ControllerModelEnum.IronLogic)
            throw new ArgumentException(nameof(controller.ControllerModel));

        // The Settings string is parsed as JSON. A null result is turned into an ArgumentException
        // below.
        var settings = JsonConvert.DeserializeObject<IronLogicControllerConnectionProperties>(controller.Settings);

        if (settings == null)
            throw new ArgumentException(nameof(controller.Settings));

        // Properties are assigned only after both checks pass, so a rejected controller leaves the
        // earlier form state as it was.
        Controller = controller;
        ControllerTitle = controller.Title;
        ControllerAddress = settings.Ip;
        Login = settings.Login;
        Password = settings.Password;
        Timeout = settings.Timeout;
        Period = settings.Period;
        ServerAddress = settings.ServerAddress;
        ServerPort = settings.ServerPort;
        // The stored IsCustomAddressEnabled flag drives the fine-tuning switch. ServerAddress and
        // ServerPort are loaded either way, so turning the switch on shows the stored values.
        IsFineTuningEnabled = settings.IsCustomAddressEnabled;
    }

    /// <summary>
    /// The async void handler lets the button fire and forget; an exception thrown inside the
    /// awaited task is caught here, and the save is marked unsuccessful.
    /// </summary>
    private async void ExecuteSaveCommand(object obj)
    {
        // Marked Running before the await, so the view can show progress while the send is
        // pending.
        Status = CommandStatus.Running;
        try
        {
        // The command is built and sent inside Task.Run. The form properties are therefore read on
        // a pool thread when the task starts.
        await Task.Run(async () =>
        {
            // With fine tuning off, the server fields are sent as null whatever the form holds.
            // For example, switch off with ServerPort 8080 sends a null port.
            var command = new EditIronLogicControllerCommand
            {
                ControllerInternalId = Controller.InternalId,
                Title = ControllerTitle,
                Address = ControllerAddress,
                Login = Login,
                Password = Password,
                Timeout = Timeout,
                Period = Period,
                IsFineTuningEnabled = IsFineTuningEnabled,
                ServerAddress = IsFineTuningEnabled ? ServerAddress : null,
                ServerPort = IsFineTuningEnabled ? ServerPort : null
            };
            var result = await _mediator.Send(command);

            IsSuccessful = result.IsSuccessful;
            // The result's status code is mapped to localized text instead of being shown raw.
            Message = _localizationProvider.GetResourceByStatusCode(result.Status);
            Status = CommandStatus.Stopped;
        });
        }
        catch (Exception ex)
        {
            // On failure the raw exception text becomes the message, not a localized resource.
            IsSuccessful = false;
            Message = ex.Message;
            Status = CommandStatus.Stopped;
        }
    }

    /// <summary>
    /// Releases nothing. The injected mediator and localization provider are not disposed here.
    /// </summary>
    public override void Dispose()
    {

    }
}
