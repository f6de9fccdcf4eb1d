/*
 * Drains pending controller events from the repository, one active controller at a time, passes
 * each event to the event handler and saves it as Done. After each full pass it waits for
 * whichever comes first, the shared event signal or 30 seconds, and then starts over with a
 * freshly read list of active controllers. An error inside one controller's queue is caught for
 * that controller only, so the other controllers still run. An error outside that, such as a
 * failure to fetch the controller ids, ends the whole loop.
 */
using Biometric.Application.Interfaces;
using Biometric.Core.Enums;
using Biometric.Core.Interfaces;
using Biometric.Core.Interfaces.Background;
using Biometric.Core.Interfaces.Repositories;
using Microsoft.Extensions.Logging;

namespace Biometric.Application.Services.Background;

public class ControllerEventQueueProcessingWorker : IBackgroundService
{
    private readonly ILogger<ControllerEventQueueProcessingWorker> _logger;
    private readonly IControllerEventHandler _eventHandler;
    private readonly IControllerEventRepository _repository;
    private readonly IControllerService _controllerService;
    private readonly IEventSignal _eventSignal;

    public ControllerEventQueueProcessingWorker(
        ILogger<ControllerEventQueueProcessingWorker> logger,
        IControllerEventHandler eventHandler,
        IControllerEventRepository repository,
        IControllerService controllerService,
        IEventSignal eventSignal)
    {
        _logger = logger;
        _eventHandler = eventHandler;
        _repository = repository;
        _controllerService = controllerService;
        _eventSignal = eventSignal;
    }

    public async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        try
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                // The controller list is re-read on every pass, so controllers started or stopped
                // between passes are picked up.
                var controllerIds = await _controllerService.GetActiveControllerInternalIds();
                foreach (var controllerId in controllerIds)
                {
                    await ProcessEventQueueByController(controllerId, cancellationToken);
                }

                _logger.LogTrace("All events in queue was processed, wait for new...");
                // WhenAny only reports the first task to finish and cancels neither task. On
                // cancellation both tasks end, and the while condition stops the loop.
                var signalTask = _eventSignal.WaitAsync(cancellationToken);
                var delayTask = Task.Delay(TimeSpan.FromSeconds(30), cancellationToken);

                var completed = await Task.WhenAny(signalTask, delayTask);
                if (completed == signalTask)
                {
                    _logger.LogInformation("Signal received immediately — continuing...");
                }
                else
                {
                    _logger.LogTrace("30 seconds elapsed — polling again...");
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error occured while proccessing controller event queue service");
        }
    }

    /// <summary>
    /// Handles this controller's pending events in the order the repository returns them. On
    /// cancellation it stops early, and the unhandled events stay pending for a later run.
    /// </summary>
    private async Task ProcessEventQueueByController(int controllerId, CancellationToken cancellationToken)
    {
        _logger.LogTrace("Trying to process event from queue for controller: {controllerInternalId}", controllerId);

        try
        {
            var events = await _repository.GetPendingEventsForController(controllerId);

            _logger.LogTrace("Queue for controller {controllerInternalId} contains {count} events",
                controllerId, events.Count());

            foreach (var nextEvent in events)
            {
                if (cancellationToken.IsCancellationRequested)
                    break;

                _logger.LogInformation("Trying to process {event}", nextEvent);

                // An event is marked Done only after HandleEvent returns. If handling or
                // saving throws, the rest of that controller's queue waits for the next pass.
                _eventHandler.HandleEvent(nextEvent);

                // ProcessedAt is set to local time, not UTC.
                nextEvent.ProcessedAt = DateTime.Now;
                nextEvent.Status = ControllerEventStatus.Done;

                // Each event is saved on its own, so events finished before a failure stay
                // Done.
                await _repository.Save(nextEvent);

                _logger.LogInformation("Event {event} processed", nextEvent);
            }

        }
        catch (Exception ex)
        {
            // Catching here keeps one controller's failure from skipping the controllers after it
            // in the same pass.
            _logger.LogError(ex, "Failed to process controller event from queue:");
        }
    }
}
