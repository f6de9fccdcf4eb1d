using Biometric.Application.Interfaces;
using Biometric.Core.Enums;
using Biometric.Core.Exceptions;
using Biometric.Core.Interfaces;
using Biometric.Core.Interfaces.EventProcessors;
using Biometric.Core.Interfaces.Repositories;
using Biometric.Core.Interfaces.TimeControl;
using Biometric.Core.Models;
using Biometric.Core.Models.Attendances;
using Microsoft.Extensions.Logging;

namespace Biometric.Application.Services;

/// <summary>
/// A new controller event is stored in the queue and wakes the queue's worker; a stored one (the worker's)
/// goes to the internal authorisation while it waits for a scan, else it opens or closes the employee's
/// attendance as its action says (no action: opens one when none is open, else closes it).
/// </summary>
public sealed class ControllerEventHandler : IControllerEventHandler
{
    private readonly ILogger<ControllerEventHandler> _logger;
    private readonly IControllerEventRepository _controllerEventRepository;
    private readonly IEventSignal _eventSignal;
    private readonly IEmployeeRepository _employeeRepository;
    private readonly IAttendanceRepository _attendanceRepository;
    private readonly IAttendanceOperationService _attendanceOperationService;
    private readonly IInternalAuthService _internalAuthService;
    private readonly INotificationService _notificationService;

    public ControllerEventHandler(ILogger<ControllerEventHandler> logger, IControllerEventRepository controllerEventRepository,
        IEventSignal eventSignal, IEmployeeRepository employeeRepository, IAttendanceRepository attendanceRepository,
        IAttendanceOperationService attendanceOperationService, IInternalAuthService internalAuthService, INotificationService notificationService)
    {
        _logger = logger;
        _controllerEventRepository = controllerEventRepository;
        _eventSignal = eventSignal;
        _employeeRepository = employeeRepository;
        _attendanceRepository = attendanceRepository;
        _attendanceOperationService = attendanceOperationService;
        _internalAuthService = internalAuthService;
        _notificationService = notificationService;
    }

    public void HandleEvent(ControllerEvent controllerEvent)
    {
        if (controllerEvent.Id == 0)
        {
            // An event its device does not number is numbered by its time (milliseconds) and its employee, so a
            // resent one is known and two employees' events in one second differ.
            if (controllerEvent.SerialNumber == 0)
                controllerEvent.SerialNumber = (int)((controllerEvent.EventTime.ToUnixTimeMilliseconds() * 1000 + controllerEvent.EmployeeExternalId) % int.MaxValue);
            try
            {
                _controllerEventRepository.Save(controllerEvent).GetAwaiter().GetResult();
            }
            catch (AlreadyExistsException)
            {
                // A resent event that the queue already holds has been received.
                _logger.LogInformation("Event {event} was already received", controllerEvent);
                return;
            }
            _eventSignal.Notify();
            return;
        }

        if (_internalAuthService.IsAccessReqested)
        {
            _internalAuthService.ProcessControllerEvent(controllerEvent);
            return;
        }

        var employee = _employeeRepository.GetEmployeeByExternalId(controllerEvent.EmployeeExternalId);
        Attendance? open;
        try
        {
            open = _attendanceRepository.GetLastNotClosedAttendanceByEmployeeId(employee.ExternalId);
        }
        catch (NotFoundException)
        {
            open = null;
        }

        var opens = controllerEvent.ActionType switch
        {
            ControllerEventActionType.OpenAttendance or ControllerEventActionType.OpenAttendanceAndDoor => true,
            ControllerEventActionType.CloseAttendance or ControllerEventActionType.CloseAttendanceAndDoor => false,
            _ => open is null,
        };
        if (opens && open is null)
        {
            _attendanceOperationService.OpenAttendance(new OpenAttendanceRequest { Employee = employee, EventTime = controllerEvent.EventTime });
            _notificationService.SendNotification(NotificationEventType.AttendanceOpened, employee);
        }
        else if (!opens && open is not null)
        {
            _attendanceOperationService.CloseAttendance(new CloseAttendanceRequest { AttendanceToClose = open, EventTime = controllerEvent.EventTime });
            _notificationService.SendNotification(NotificationEventType.AttendanceClosed, employee);
        }
        else
        {
            _logger.LogWarning("Event {event} of {employee} finds no attendance to {action}", controllerEvent, employee, opens ? "open" : "close");
            _notificationService.SendNotification(opens ? NotificationEventType.EventProcessingErrorAlreadyOpened : NotificationEventType.EventProcessingErrorNotFoundAttendance, employee);
        }
    }

    public void HandleEvent(MobileEvent mobileEvent) =>
        _attendanceOperationService.ProcessMobileAttendance(new MobileAttendanceRequset
        {
            Pmid = mobileEvent.Pmid,
            Id = mobileEvent.Id,
            TerminalGroupId = mobileEvent.TerminalGroupId,
            OpenedAt = mobileEvent.OpenedAt,
            ClosedAt = mobileEvent.ClosedAt,
            EmployeeId = mobileEvent.EmployeeId,
            RoleId = mobileEvent.RoleId,
            IsSentToTerminal = mobileEvent.IsSentToTerminal
        }).GetAwaiter().GetResult();
}

/// <summary>
/// Wakes every waiting worker, so that a wait given up (the worker's poll won) takes no signal from the current one;
/// a signal given while none waits is kept for the next wait.
/// </summary>
public sealed class EventSignal : IEventSignal
{
    private readonly object _lock = new();
    private TaskCompletionSource _signal = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public Task WaitAsync(CancellationToken token)
    {
        lock (_lock)
        {
            var signal = _signal.Task;
            if (signal.IsCompleted)
                _signal = new(TaskCreationOptions.RunContinuationsAsynchronously);
            return signal.WaitAsync(token);
        }
    }

    public void Notify()
    {
        lock (_lock)
            _signal.TrySetResult();
    }
}
