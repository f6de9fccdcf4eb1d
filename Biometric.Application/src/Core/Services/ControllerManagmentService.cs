/*
 * Keeps running biometric device drivers in step with the controllers stored by the entity
 * provider, starting and stopping them with license checks and user notifications, and
 * synchronizes them on a timer. Initialize must run first: it checks the initial login, subscribes
 * to setting changes, arms the timer and then starts each stored controller through
 * StartController. Started drivers sit in one private list that stopping, synchronization, the
 * lookup methods and Dispose all read or change. The timer callback and manual runs both go
 * through TrySynchronize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Biometric.Application.Core.Biometric.Controllers;
using Biometric.Application.Core.DTOs;
using Biometric.Application.Core.Entity;
using Biometric.Application.Core.Entity.Models;
using Biometric.Application.Core.Exceptions;
using Biometric.Application.Core.Settings;
using Timer = System.Threading.Timer;

namespace Biometric.Application.Core.Services;

	public sealed class ControllerManagmentService : IDisposable
	{
		private readonly ILogger<ControllerManagmentService> _logger;
		private readonly IEntityProvider _entityProvider;
		/// <summary>
		/// Holds only drivers whose Initialize returned without throwing; entries are matched to
		/// stored controllers by Id.
		/// </summary>
		private readonly List<BaseController> _controllers;
    private readonly SettingsProvider _settingsProvider;
    private readonly NotificationService _notificationService;
    private readonly LicensingService _licensing;
    /// <summary>
    /// Raised with an active status after a successful start and an inactive one in StopController.
    /// </summary>
    public Action<ControllerActivityStatusDto> ControllerActivityStatusChanged { get; set; }
    readonly Timer _timer;

		public ControllerManagmentService(
			ILogger<ControllerManagmentService> logger,
			IEntityProvider entityProvider,
      SettingsProvider settingsProvider,
      LicensingService licensing,
      NotificationService notificationService
    )
		{
			_logger = logger;
			_entityProvider = entityProvider;
			_controllers = new List<BaseController>();
			_settingsProvider = settingsProvider;
			_notificationService = notificationService;
      _licensing = licensing;
			// This constructor leaves the timer with no due time, so it never fires until
			// SetupSynchronizationTimer calls Change; the callback discards the Task that
			// RunSynchronization returns.
			_timer = new Timer((state) => { RunSynchronization(); });
		}

    private async Task RunSynchronization()
    {
        await TrySynchronize();
    }

    /// <summary>
    /// Handler for SettingUpdatedNotification that ignores every setting except the synchronization
    /// timeout.
    /// </summary>
    private void SetupSynchronizationTimer(SettingName settingName)
    {
      if (settingName != SettingName.ControllersSyncronizationTimeout) return;
      SetupSynchronizationTimer();
    }

	  private void SetupSynchronizationTimer()
	  {
		  int synchronizationTimeout = _settingsProvider.ControllersSyncronizationTimeout;
		  // Due time and period are both the setting, so a value of 30 fires first 30 minutes
		  // after this call and then every 30 minutes; each call restarts that countdown.
		  _timer.Change(TimeSpan.FromMinutes(synchronizationTimeout), TimeSpan.FromMinutes(synchronizationTimeout));
		  _logger.LogInformation($"Synchronization timeout is set to {synchronizationTimeout} minutes");
	  }

	public async Task Initialize()
    {
	    // Without a successful initial login neither the setting subscription nor the timer is set
	    // up, so no scheduled synchronization runs.
	    if (!_settingsProvider.IsSuccessfulInitialLogin)
	    {
		    _logger.LogWarning("Application not authorized on biometric server!");
		    return;
	    }

	    // Subscribed before the first arming so later edits of the timeout reschedule the timer.
	    _settingsProvider.SettingUpdatedNotification += SetupSynchronizationTimer;
	    SetupSynchronizationTimer();

		var controllers = _entityProvider.GetControllers();
		if (controllers.Count() == 0)
		{
			_logger.LogWarning("No one configured controller was found in db!");
			return;
		}

		foreach (var controller in controllers)
		{
			// Controllers start one after another; StartController catches its own failures, so
			// one failing controller does not stop the rest.
			await StartController(controller);
		}
	}

	public async Task StopController(Controller controller)
	{
        // Raised before the lookup, so the inactive status is reported even for a controller that
        // was not running.
        ControllerActivityStatusChanged?.Invoke(new ControllerActivityStatusDto(controller, isControllerActive: false));
		BaseController? controllerToStop = _controllers.FirstOrDefault(c => c.Id == controller.Id);

		if (controllerToStop == null)
			return;

		// The driver leaves the list before it is disposed and its license is released.
		_controllers.Remove(controllerToStop);
		controllerToStop.Dispose();
        await _licensing.FreeLicense(controller);
	}

	public async Task StartController(Controller controller)
	{
		try
		{
          	// Disabled or already running controllers return here, before any license is reserved.
          	if (!controller.IsEnabled)
			{
				_logger.LogInformation($"Controller {controller.Title} is disabled");
				return;
			}
          
			if (IsControllerActive(controller))
			{
				_logger.LogInformation($"Controller {controller.Title} alredy started");
				return;
			}

            // A license is reserved before the driver exists; any later exception, such as an
            // unknown model or a failing Initialize, reaches a catch that frees it again.
            await _licensing.EnsureControllerCanBeUsed(controller);
            // Only the three listed models map to drivers; any other value, None included, throws
            // and is handled by the general catch.
            BaseController biometricController = controller.ControllerModel switch {
				ControllerModelEnum.HikVision => ServiceProvider.GetService<HikvisionController>(),
				ControllerModelEnum.ZK => ServiceProvider.GetService<ZKController>(),
				ControllerModelEnum.Pincode => ServiceProvider.GetService<PincodeController>(),
				_ => throw new BiometricException($"Failed to find controller implementation for controller model {controller.ControllerModel}")
            };

			biometricController.Initialize(controller);

			// Added only after Initialize returns, so a failed start leaves the list unchanged.
			_controllers.Add(biometricController);

			_logger.LogInformation($"Controller {controller.Title} was successfully initialized");
			ControllerActivityStatusChanged?.Invoke(new ControllerActivityStatusDto(controller));
			
			if (controller.ControllerModel == ControllerModelEnum.None) return;
			_notificationService.ShowNotification(NotificationEventType.ControllerSuccessfullyStarted, controller);
		}
        catch (LicenseException licenseException)
        {
	        _logger.LogError(licenseException, $"Failed to initailize controller {controller}:");
	        _notificationService.ShowNotification(NotificationEventType.NotEnoughControllerLicense, controller);
            await _licensing.FreeLicense(controller);
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, $"Failed to initailize controller {controller}:");
            _notificationService.ShowNotification(NotificationEventType.FailedToStartController, controller);
            await _licensing.FreeLicense(controller);
        }
	}

	 /// <summary>
	 /// Returns false with no notification when the controller is not running; otherwise one
	 /// notification reports the outcome.
	 /// </summary>
	 public async Task<bool> TrySynchronizeController(Controller controller) 
		{
		try
		{
			BaseController? controllerToSynchronize = _controllers.FirstOrDefault(c => c.Id == controller.Id);
			if (controllerToSynchronize == null)
				return false;

			bool isSynchronizationSuccessful = await controllerToSynchronize.TrySynchronize();
			_logger.LogInformation("Controllers sychronization completed!");
			if (isSynchronizationSuccessful)
				_notificationService.ShowNotification(NotificationEventType.ControllerSynchronizationCompletedSuccsessfully, controller);
			else
				_notificationService.ShowNotification(NotificationEventType.ControllerSynchronizationCompletedWithErrors, controller);
			
				return isSynchronizationSuccessful;

		}
		catch (Exception exception)
		{
			_logger.LogError(exception, "Controllers sychronization completed with errors:");
			_notificationService.ShowNotification(NotificationEventType.ControllerSynchronizationCompletedWithErrors, controller);
			return false;

		}	
	 }

	public async Task<bool> TrySynchronize(bool isUnscheduled=false)
	{
		// These early returns come before the try, so the finally block does not run and a manual
		// call does not reschedule the timer here.
		if (_entityProvider.GetControllers().Count() == 0)
		{
			_logger.LogWarning("No one configured controller was found in db!");
			return false;
		}

		if (_controllers.Count() == 0)
		{
			_logger.LogWarning("No one started controller was found!");
			return false;
		}
		
		try
		{
			// All drivers start synchronizing before any is awaited; the result is true only if
			// each returns true, so results of true and false give false, and an exception from
			// any task goes to the catch.
			List<Task<bool>> synchronizationTasks = new();
			foreach (var controller in _controllers)
			{
				synchronizationTasks.Add(controller.TrySynchronize());
			}

			bool[] synchronizationResults = await Task.WhenAll(synchronizationTasks);
			_logger.LogInformation("Controllers sychronization completed!");
            bool isSynchronizationSuccessful = synchronizationResults.All(r => r);
			if (isSynchronizationSuccessful)
				_notificationService.ShowNotification(NotificationEventType.ControllersSynchronizationCompletedSuccsessfully);
			else
				_notificationService.ShowNotification(NotificationEventType.ControllersSynchronizationCompletedWithErrors);
			
            return isSynchronizationSuccessful;
		}
		catch (Exception exception)
		{
			_logger.LogError(exception, "Controllers sychronization completed with errors:");
			_notificationService.ShowNotification(NotificationEventType.ControllersSynchronizationCompletedWithErrors);
			return false;
		}
		finally
		{
			// A manual run restarts the timer so the next scheduled run is a full period after it.
			if (isUnscheduled)
				SetupSynchronizationTimer();
			
			_logger.LogInformation($"Next synchronization in {_settingsProvider.ControllersSyncronizationTimeout} minutes");
		}
	}

	public bool IsControllerActive(Controller controller)
	{
		return _controllers.Any(c => c.Id == controller.Id);
	}

	public void Dispose()
	{
		_logger.LogInformation("Disposing...");
		foreach (var controller in _controllers)
		{
			// Looks up the stored record for each driver and skips records whose model is None.
			var controllerModel =
				_entityProvider.GetControllers().FirstOrDefault(c => c.Id == controller.Id && c.ControllerModel != ControllerModelEnum.None);

			if (controllerModel != null)
			{
				// The release is started without waiting, so drivers may be disposed before their
				// licenses are freed.
				Task.Run(() => _licensing.FreeLicense(controllerModel));
			}
		}
		
		foreach (var controller in _controllers)
		{
			controller.Dispose();
		}
	}

  public ZKController GetFingerprintRegistrationController()
  {
    // Matches the exact runtime type, so only ZKController itself counts; with none running the
    // user is notified and an exception is thrown.
    var enabledControllers = _controllers.FirstOrDefault(c => c.GetType() == typeof(ZKController));
    if (enabledControllers is null)
    {
      _notificationService.ShowNotification(NotificationEventType.NoActiveControllerFound);
      throw new BiometricException("Failed to find active controller for registration.");
    }

    return (ZKController)enabledControllers;
  }


	/// <summary>
	/// Returns a lazy query over the live list, evaluated when enumerated; models other than ZK and
	/// HikVision throw.
	/// </summary>
	public IEnumerable<BaseController> GetActiveControllers(ControllerModelEnum controllerModel)
	{
		switch (controllerModel)
		{
			case ControllerModelEnum.ZK:
				return _controllers.Where(c => c.GetType() == typeof(ZKController));
			case ControllerModelEnum.HikVision:
				return _controllers.Where(c => c.GetType() == typeof(HikvisionController));
			default:
				throw new BiometricException($"This method not implemented for {controllerModel} controller model");
		}
	}
}
