/*
 * Edits an existing ZK controller and sends the changes through MediatR. SetController checks the
 * model, takes the title and working mode from the ControllerView, and takes only the threshold
 * from its JSON settings. SaveCommand sends an EditZKControllerCommand keyed by the controller's
 * InternalId from a pool thread. It then writes back the success flag and a localized message.
 * Threshold stays within 50 to 100 through its setter.
 */
using Biometric.Application.UI.Extensions;
using System.Windows.Input;
using System;
using Biometric.Application.Models;
using Biometric.Application.Requests.Controllers.Command;
using Biometric.Application.Requests.Controllers.Command.EditZKController;
using Biometric.Application.Requests.Controllers.Request;
using Biometric.Core.Enums;
using Biometric.UI.Common;
using Biometric.UI.Common.ViewModel;
using Biometric.UI.Interfaces;
using MediatR;
using Newtonsoft.Json;

namespace Biometric.Application.UI.ViewModel;

public sealed class ZKControllerEditViewModel : DisposableViewModelBase
{
    private CommandStatus _status;
    private WorkingMode _selectedWorkingMode;
    private string _controllerTitle;
    private int _threshold;
    private string _message;
    private bool? _isSuccessful;
    private readonly ILocalizationProvider _localizationProvider;
    private readonly IMediator _mediator;

    /// <summary>
    /// Set only by SetController. Its InternalId identifies which stored controller the edit
    /// command updates.
    /// </summary>
    public ControllerView Controller { get; private set; }
    /// <summary>
    /// Offers only OneWay and TwoWay, the same choice as creation. The list is rebuilt on every
    /// read.
    /// </summary>
    public IEnumerable<WorkingMode> WorkingModes => Enum.GetValues(typeof(WorkingMode)).Cast<WorkingMode>()
        .Where(wm => wm is WorkingMode.OneWay or WorkingMode.TwoWay);

    public WorkingMode SelectedWorkingMode
    {
        get => _selectedWorkingMode;
        set
        {
            _selectedWorkingMode = value;
            OnPropertyChanged(nameof(SelectedWorkingMode));
        }
    }

    public string ControllerTitle
    {
        get => _controllerTitle;
        set
        {
            _controllerTitle = value;
            OnPropertyChanged(nameof(ControllerTitle));
        }
    }

    /// <summary>
    /// Граница идентификации.
    /// Идентификация считается успешной в случае если сходство считанного отпечатка с эталоном 
    /// выше данного порога. Лучше не делать слишком низким для устранения ложных срабатываний.
    /// Ограничение снизу: 50, ограничение сверху: 100
    /// </summary>
    public int Threshold
    {
        get => _threshold;
        set
        {
            int result;

            // Clamps instead of rejecting. For example, 120 is stored as 100, 30 as 50, and 80
            // stays 80.
            if (value > 100) result = 100;
            else if (value < 50) result = 50;
            else result = value;

            _threshold = result;
            OnPropertyChanged(nameof(Threshold));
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

    public new CommandStatus Status
    {
        get => _status;
        set
        {
            _status = value;
            OnPropertyChanged(nameof(Status));
        }
    }

    public ICommand SaveCommand { get; }

    public ZKControllerEditViewModel(ILocalizationProvider localizationProvider, IMediator mediator)
    {
        _localizationProvider = localizationProvider;
        _mediator = mediator;
        SaveCommand = new RelayCommand(ExecuteSaveCommand);
        Status = CommandStatus.Stopped;
    }

    public void SetController(ControllerView controller)
    {
        // Rejects any controller whose model is not ZK before its settings are parsed as ZK
        // properties.
        if (controller.ControllerModel != ControllerModelEnum.ZK)
            throw new ArgumentException(nameof(controller.ControllerModel));

        // Only Threshold is read from the parsed settings. Title and working mode come from the
        // ControllerView itself.
        var settings = JsonConvert.DeserializeObject<ZKControllerConnectionProperties>(controller.Settings);

        if (settings == null)
            throw new ArgumentException(nameof(controller.Settings));

        Controller = controller;
        ControllerTitle = controller.Title;
        SelectedWorkingMode = controller.WorkingMode;
        // A stored value below 50 falls back to 75 rather than being clamped to 50. For example, 0
        // or 40 becomes 75. A stored 120 passes this test, and the setter lowers it to 100.
        Threshold = settings.Threshold >= 50 ? settings.Threshold : 75;
    }

    private async void ExecuteSaveCommand(object obj)
    {
        Status = CommandStatus.Running;
        // Like creation, the send runs on a pool thread and Status returns to Stopped after a
        // result arrives or the send fails.
        try
        {
        await Task.Run(async () =>
        {
            // Carries the internal id so the handler edits the existing record rather than
            // creating one.
            var command = new EditZKControllerCommand
            {
                ControllerInternalId = Controller.InternalId,
                Title = ControllerTitle,
                WorkingMode = SelectedWorkingMode,
                Threshold = Threshold
            };
            var result = await _mediator.Send(command);

            IsSuccessful = result.IsSuccessful;
            Message = _localizationProvider.GetResourceByStatusCode(result.Status);
            Status = CommandStatus.Stopped;
        });
        }
        catch (Exception ex)
        {
            // The raw exception text becomes the message, and the save counts as failed.
            IsSuccessful = false;
            Message = ex.Message;
        }
        finally
        {
            // Runs on both paths, so Status ends Stopped whether the send succeeded or threw.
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
