/*
 * Keeps the set of started controllers in memory and sends each start, stop and synchronisation to
 * the ZK, Hikvision or IronLogic service chosen by the controller's model. A start takes a server
 * licence, activates the device and marks the controller enabled. A stop removes the controller
 * from the set, stops the device and frees the licence. Synchronisation runs only for started
 * controllers, one at a time per controller, and every outcome is reported through the
 * notification service.
 */
using System.Collections.Concurrent;
using Biometric.ApiClient;
using Biometric.Application.Interfaces;
using Biometric.Core.Enums;
using Biometric.Core.Exceptions;
using Biometric.Core.Interfaces;
using Biometric.Core.Interfaces.ControllerServices;
using Biometric.Core.Interfaces.Repositories;
using Biometric.Core.Models;
using Microsoft.Extensions.Logging;

namespace Biometric.Application.Services.ControllerServices;

/// <summary>
/// Starts, stops and synchronises the controllers through the device service of their model, and holds
/// the started ones. A start takes the controller's licence from the server first.
/// </summary>
internal sealed class ControllerService : IControllerService
{
    private readonly ILogger<ControllerService> _logger;
    private readonly IControllerRepository _controllerRepository;
    private readonly IClient _client;
    private readonly INotificationService _notificationService;
    private readonly IZKControllerService _zk;
    private readonly IHikvisionControllerService _hikvision;
    private readonly IIronLogicControllerService _ironLogic;
    /// <summary>
    /// Maps internal id to started controller; an id is present only after a successful device
    /// start.
    /// </summary>
    private readonly ConcurrentDictionary<int, Controller> _active = new();
    /// <summary>
    /// Used as a set of internal ids that are being synchronised; the bool value is never read.
    /// </summary>
    private readonly ConcurrentDictionary<int, bool> _inAction = new();

    public ControllerService(ILogger<ControllerService> logger, IControllerRepository controllerRepository, IClient client,
        INotificationService notificationService, IZKControllerService zk, IHikvisionControllerService hikvision,
        IIronLogicControllerService ironLogic)
    {
        _logger = logger;
        _controllerRepository = controllerRepository;
        _client = client;
        _notificationService = notificationService;
        _zk = zk;
        _hikvision = hikvision;
        _ironLogic = ironLogic;
    }

    public Task<bool> IsControllerInAction(Controller controller) => Task.FromResult(_inAction.ContainsKey(controller.InternalId));

    public Task<bool> IsControllerActive(Controller controller) => Task.FromResult(_active.ContainsKey(controller.InternalId));

    /// <summary>
    /// Returns a copy of the keys, so later starts and stops do not change the returned list.
    /// </summary>
    public Task<IReadOnlyCollection<int>> GetActiveControllerInternalIds() => Task.FromResult<IReadOnlyCollection<int>>(_active.Keys.ToList());

    /// <summary>
    /// A refused licence ends in NotEnoughControllerLicense, a failed start in FailedToStartController;
    /// either frees the licence again.
    /// </summary>
    public async Task<bool> StartControllerAsync(Controller controller)
    {
        // An already started controller returns true without taking another licence.
        if (_active.ContainsKey(controller.InternalId))
            return true;
        try
        {
            await _client.TakeLicenseForController(controller.ExternalId);
        }
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException)
        {
            _logger.LogError(e, "Failed to take a licence for controller {controller}", controller);
            _notificationService.SendNotification(NotificationEventType.NotEnoughControllerLicense, controller);
            await FreeLicense(controller);
            return false;
        }

        try
        {
            // An unknown model also fails here, because Device throws BiometricException, and so
            // it is reported as a failed start.
            await Activate(controller);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Failed to start controller {controller}", controller);
            _notificationService.SendNotification(NotificationEventType.FailedToStartController, controller);
            await FreeLicense(controller);
            return false;
        }

        _notificationService.SendNotification(NotificationEventType.ControllerSuccessfullyStarted, controller);
        return true;
    }

    /// <summary>
    /// What follows the licence step: the device service starts the controller, which is then held
    /// as active and stored as enabled.
    /// </summary>
    internal async Task Activate(Controller controller)
    {
        await Device(controller).Start(controller);
        // The controller is held as active only after the device start succeeds, so a failed start
        // leaves it out of _active.
        _active[controller.InternalId] = controller;
        controller.IsEnabled = true;
        _controllerRepository.Save(controller);
        _logger.LogInformation("Controller {controller} started", controller);
    }

    /// <summary>
    /// A stop at exit leaves the controller enabled, so that the next start starts it again.
    /// </summary>
    public async Task StopControllerAsync(Controller controller, bool isExitStop = false)
    {
        // Only a held controller goes through a device stop and a licence release; stopping one
        // that is not started skips straight to the enabled flag.
        if (_active.TryRemove(controller.InternalId, out var active))
        {
            try
            {
                // The stop uses the instance held at start, not the one passed in.
                await Device(active).Stop(active);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Failed to stop controller {controller}", controller);
            }
            // The licence is freed even when the device stop threw.
            await FreeLicense(controller);
        }

        if (!isExitStop)
        {
            // A normal stop stores the controller as disabled even if it was not started.
            controller.IsEnabled = false;
            _controllerRepository.Save(controller);
        }
    }

    public async Task SynchronizeControllerAsync(Controller controller)
    {
        // TryAdd acts as the per-controller lock: a second synchronisation of the same controller
        // returns here while the first one runs.
        if (!_active.TryGetValue(controller.InternalId, out var active) || !_inAction.TryAdd(controller.InternalId, true))
        {
            _logger.LogWarning("Controller {controller} is not started or is already synchronising", controller);
            return;
        }
        try
        {
            await Device(active).Sync(active);
            _notificationService.SendNotification(NotificationEventType.ControllerSynchronizationCompletedSuccsessfully, controller);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Failed to synchronise controller {controller}", controller);
            _notificationService.SendNotification(NotificationEventType.ControllerSynchronizationCompletedWithErrors, controller);
        }
        finally
        {
            // The lock is released even when synchronisation throws, so a failed sync does not
            // block later ones.
            _inAction.TryRemove(controller.InternalId, out _);
        }
    }

    /// <summary>
    /// Each started controller is then synchronised, as the start command does: a ZK sensor begins to capture
    /// in its synchronisation.
    /// </summary>
    public async Task StartEnabledControllersAsync()
    {
        // Controllers are started and synchronised one after another, and one that fails to start
        // is not synchronised.
        foreach (var controller in _controllerRepository.GetEnabledCoontrollers())
            if (await StartControllerAsync(controller))
                await SynchronizeControllerAsync(controller);
    }

    public async Task StopActiveControllersAsync()
    {
        // The values are copied first, because each stop removes its entry from _active during the
        // loop.
        foreach (var controller in _active.Values.ToList())
            await StopControllerAsync(controller, isExitStop: true);
    }

    /// <summary>
    /// All started controllers synchronise at once; each is still guarded by _inAction.
    /// </summary>
    public Task SynchronizeActiveControllersAsync() => Task.WhenAll(_active.Values.ToList().Select(SynchronizeControllerAsync));

    private async Task FreeLicense(Controller controller)
    {
        try
        {
            // Only HTTP failures and timeouts are logged and swallowed; any other exception
            // propagates to the caller.
            await _client.FreeLicenseByController(controller.ExternalId);
        }
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException)
        {
            _logger.LogWarning(e, "Failed to free the licence of controller {controller}", controller);
        }
    }

    /// <summary>
    /// Picks the start, stop and sync delegates of the model's device service; any other model
    /// throws BiometricException.
    /// </summary>
    private (Func<Controller, Task> Start, Func<Controller, Task> Stop, Func<Controller, Task> Sync) Device(Controller controller) => controller.ControllerModel switch
    {
        ControllerModelEnum.ZK => (_zk.StartController, _zk.StopController, _zk.SyncController),
        ControllerModelEnum.HikVision => (_hikvision.StartController, _hikvision.StopController, _hikvision.SyncController),
        ControllerModelEnum.IronLogic => (_ironLogic.StartController, _ironLogic.StopController, _ironLogic.SyncController),
        _ => throw new BiometricException($"Failed to find controller implementation for controller model {controller.ControllerModel}")
    };
}
