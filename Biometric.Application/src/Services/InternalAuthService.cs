/*
 * Holds at most one waiting access request. WaitForAccessGranted replaces any earlier one, raises
 * AccessRequsted with the required right and awaits a completion source. ProcessControllerEvent
 * completes that source with the scan's result, and cancelling completes it with false. Both sides
 * share _pending and _request, so whichever runs first decides the request.
 */
using Biometric.Core.Authorization;
using Biometric.Core.Interfaces.EventProcessors;
using Biometric.Core.Interfaces.Repositories;
using Biometric.Core.Models;
using Microsoft.Extensions.Logging;

namespace Biometric.Application.Services;

/// <summary>
/// Authorises an operation in the app by a scan: while a request waits, the next controller event decides
/// it, granted when the scanned employee's roles hold the right of the request's module and mode.
/// </summary>
public sealed class InternalAuthService : IInternalAuthService
{
    private readonly ILogger<InternalAuthService> _logger;
    private readonly IEmployeeRepository _employeeRepository;
    /// <summary>
    /// This is non-null exactly while a request waits, and IsAccessReqested reads it.
    /// </summary>
    private TaskCompletionSource<bool>? _pending;
    private AccessRequest? _request;

    public InternalAuthService(ILogger<InternalAuthService> logger, IEmployeeRepository employeeRepository)
    {
        _logger = logger;
        _employeeRepository = employeeRepository;
    }

    public Action<AccessResponse> AccessEvent { get; set; } = _ => { };

    public Action<string> AccessRequsted { get; set; } = _ => { };

    public bool IsAccessReqested => _pending is not null;

    public Employee LastAuthorizedEmployee { get; private set; } = null!;

    public string ReqiredRight { get; private set; } = string.Empty;

    public async Task<bool> WaitForAccessGranted(AccessRequest request)
    {
        // An earlier waiter is released with false before the new request takes its place.
        CancelAllAccessRequests();
        ReqiredRight = AccessRightsRequestData.GetAccessRight(request.Source);
        // Continuations run asynchronously, so the awaiting caller does not resume inside
        // TrySetResult on the thread that processed the scan.
        var pending = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        (_request, _pending) = (request, pending);
        AccessRequsted(ReqiredRight);
        var granted = await pending.Task;
        request.Status = AccessRequestStatus.Completed;
        return granted;
    }

    public void ProcessControllerEvent(AttendanceEvent eventToProcess)
    {
        // Events that arrive when nothing waits, or that are not a ControllerEvent, are ignored.
        if (_pending is not { } pending || _request is null || eventToProcess is not ControllerEvent controllerEvent)
            return;
        var employee = _employeeRepository.GetEmployeeByExternalId(controllerEvent.EmployeeExternalId, false);
        // An external id with no stored employee denies access.
        var granted = employee is not null && employee.HasRight(ReqiredRight);
        _logger.LogInformation("Access {right} for {employee}: {granted}", ReqiredRight, employee, granted);
        LastAuthorizedEmployee = granted ? employee! : null!;
        // This is cleared before AccessEvent runs, so a request started from a handler is not
        // decided by this scan. The awaiting caller resumes last.
        _pending = null;
        AccessEvent(new AccessResponse(_request, granted ? AccessEventResult.Granted : AccessEventResult.Denied));
        pending.TrySetResult(granted);
    }

    /// <summary>
    /// The scan is processed on a thread-pool thread, and the returned task finishes when the
    /// decision is made.
    /// </summary>
    public Task ProcessControllerEventAsync(AttendanceEvent eventToProcess) => Task.Run(() => ProcessControllerEvent(eventToProcess));

    public void CancelAllAccessRequests()
    {
        var pending = _pending;
        // The field is cleared before completing. TrySetResult leaves an already completed source
        // unchanged, so a cancel racing a scan completes the request only once.
        _pending = null;
        pending?.TrySetResult(false);
    }

    public void Logout()
    {
        CancelAllAccessRequests();
        LastAuthorizedEmployee = null!;
    }
}
