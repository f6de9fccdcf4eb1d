/*
 * Backs the form for creating a ZK controller and sends it through MediatR. The constructor sets
 * the defaults: one-way mode, threshold 75 and status Stopped. The Threshold setter keeps the
 * value within 50 to 100. SaveCommand packs the title, mode and threshold into a
 * CreateZKControllerCommand and sends it from a pool thread. It then writes back the success flag,
 * a localized message and the status.
 */
using Biometric.Application.UI.Extensions;
using System.Windows.Input;
using System;
using Biometric.Application.Requests.Controllers.Command.CreateZKController;
using Biometric.Core.Enums;
using Biometric.UI.Common;
using Biometric.UI.Common.ViewModel;
using Biometric.UI.Interfaces;
using MediatR;

namespace Biometric.Application.UI.ViewModel;

public sealed class ZKControllerCreationViewModel : DisposableViewModelBase
{
    private CommandStatus _status;
    private WorkingMode _selectedWorkingMode;
    private string _controllerTitle;
    private string _message;
    private bool? _isSuccessful;
    private int _threshold;
    private readonly IMediator _mediator;
    private readonly ILocalizationProvider _localizationProvider;

    /// <summary>
    /// Offers only OneWay and TwoWay from the enum. The list is rebuilt on every read.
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

            // Clamps instead of rejecting. For example, 120 is stored as 100, 30 as 50, and 75
            // stays 75.
            if (value > 100) result = 100;
            else if (value < 50) result = 50;
            else result = value;

            _threshold = result;
            OnPropertyChanged(nameof(Threshold));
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

    public ZKControllerCreationViewModel(IMediator mediator, ILocalizationProvider localizationProvider)
    {
        _mediator = mediator;
        _localizationProvider = localizationProvider;
        SaveCommand = new RelayCommand(ExecuteSaveCommand);
        // Defaults to OneWay, one of the two modes in WorkingModes.
        SelectedWorkingMode = WorkingMode.OneWay;
        // Goes through the clamping setter. 75 is within range, so it is kept.
        Threshold = 75;
        Status = CommandStatus.Stopped;
    }
        
    private async void ExecuteSaveCommand(object obj)
    {
        Status = CommandStatus.Running;
        try
        {
        await Task.Run(async () =>
        {
            // The title is sent as the user left it, including null if the field was never edited.
            var command = new CreateZKControllerCommand
            {
                Title = ControllerTitle,
                WorkingMode = SelectedWorkingMode,
                Threshold = Threshold
            };
            var result = await _mediator.Send(command);

            IsSuccessful = result.IsSuccessful;
            // Maps the result's status code to localized text for the view.
            Message = _localizationProvider.GetResourceByStatusCode(result.Status);
            Status = CommandStatus.Stopped;
        });
        }
        catch (Exception ex)
        {
            // A thrown exception is shown by its raw message and counts as a failed save.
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
