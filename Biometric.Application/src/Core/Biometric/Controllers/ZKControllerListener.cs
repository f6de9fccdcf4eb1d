/*
 * Turns fingerprint captures from a ZK device into either registration data or authorization
 * events. SetController must supply a ZKController before captures are processed. In registration
 * mode, OnCapture reads the template and raw image and raises RegistrationTemplateCollected.
 * Otherwise it matches the capture against the device's fingerprint cache and requires a score
 * above the threshold. It then resolves the fingerprint and its employee from the entity provider
 * and raises EmployeeAuthorized, which the constructor wires to the event router. The threshold is
 * copied from settings and refreshed when the Threshold setting changes.
 */
using System;
using Microsoft.Extensions.Logging;
using System.Threading;
using System.Threading.Tasks;
using Biometric.Application.Core.Biometric.Models;
using Biometric.Application.Core.Entity;
using Biometric.Application.Core.Entity.Models;
using Biometric.Application.Core.Exceptions;
using Biometric.Application.Core.Services;
using Biometric.Application.Core.Settings;
using Microsoft.Extensions.Logging;
using System.Linq;
using System.Threading.Tasks;
using Biometric.Application.Core.Biometric.Exceptions;
using Biometric.Application.Core.Biometric.Models;
using Biometric.Application.Core.DTOs;
using Biometric.Application.Core.Entity;
using Biometric.Application.Core.Entity.Models;
using Biometric.Application.Core.Services;
using Biometric.Application.Core.Settings;
using Microsoft.Extensions.Logging;
using Timer = System.Timers.Timer;
using System;
using System.IO;
using Biometric.Application.Core.DTOs;
using Biometric.Application.Core.Entity;
using Biometric.Application.Core.Entity.Models;
using Biometric.Application.Core.Exceptions;
using Biometric.Application.Core.Services;
using Biometric.Application.Core.Settings;
using Microsoft.Extensions.Logging;

namespace Biometric.Application.Core.Biometric.Controllers;

public sealed class ZKControllerListener : BaseControllerListener
{
	/// <summary>
	/// Null until SetController runs. While it is null, OnCapture throws and settings updates are
	/// ignored.
	/// </summary>
	private ZKController? _controller;

	private readonly ILogger<ZKControllerListener> _logger;
	private readonly IEntityProvider _entityProvider;
	private readonly SettingsProvider _settingsProvider;
	private readonly NotificationService _notificationService;
	private readonly BiometricEventRouter _router;

	/// <summary>
	/// Copied from settings in the constructor and refreshed only through UpdateControllerSettings.
	/// </summary>
	private int _threshold;

	public Action<FingerprintRegistrationDto> RegistrationTemplateCollected;

	public ZKControllerListener(ILogger<ZKControllerListener> logger,
		IEntityProvider entityProvider,
		SettingsProvider settingsProvider,
		NotificationService notificationService,
		BiometricEventRouter biometricEventRouter)
	{
		_logger = logger;
		_entityProvider = entityProvider;
		_settingsProvider = settingsProvider;
		_notificationService = notificationService;
		_router = biometricEventRouter;

		_settingsProvider.SettingUpdatedNotification += UpdateControllerSettings;
		EmployeeAuthorized += _router.EventHandler;

		_threshold = _settingsProvider.Threshold;
		_logger.LogInformation($"Configured");
	}

	public override void SetController(BaseController controller)
	{
		// Rejects other controller types with a BiometricException instead of storing a null from
		// the as-cast.
		if (controller is not ZKController)
		{
			throw new BiometricException($"Controller type should be {typeof(ZKController)}");
		}

		this._controller = controller as ZKController;
	}

	private void UpdateControllerSettings(SettingName settingName)
	{
		// While no controller or device is attached, setting changes are dropped, so the threshold
		// keeps its previous value until the next Threshold change arrives.
		if (this._controller?.ZK == null)
		{
			return;
		}

		if (settingName == SettingName.Threshold)
		{
			this._threshold = _settingsProvider.Threshold;
		}
	}

	private void OnCapture(bool ActionResult, object ATemplate)
	{
		// The work runs on the thread pool and the task is not awaited, so exceptions thrown
		// inside, including the missing-controller one, do not reach the caller.
		Task.Run(() =>
		{
			if (this._controller == null)
			{
				throw new BiometricException($"Controller is not set");
			}

			int score;
			int ProcessedFP;

			if (this._controller.IsRegistrationModeActive)
			{
				var template = this._controller.ZK.GetTemplateAsString();
				// The buffer holds one byte per pixel; for example, a 300 by 400 image gives a
				// 120000-byte buffer.
				var imageBytes = new byte[this._controller.ZK.ImageWidth * this._controller.ZK.ImageHeight];
				object toPass = imageBytes;
				// The buffer is passed by reference as an object and cast back afterwards, so the
				// array read from toPass is what gets wrapped.
				this._controller.ZK.GetFingerImage(ref toPass);
				imageBytes = (byte[])toPass;

				var fingerprint = new FingerprintRegistrationDto
				{
					Template = template,
					ImageStream = new MemoryStream(imageBytes),
				};

				RegistrationTemplateCollected?.Invoke(fingerprint);
			}
			else
			{
				score = 0;
				ProcessedFP = 0;

				int returnedFP = this._controller.ZK.IdentificationInFPCacheDB(
					this._controller.ZKDBHandle,
					ATemplate,
					ref score,
					ref ProcessedFP);

				// A result of -1 from the cache lookup means no match. The score must strictly
				// exceed the threshold, so with a threshold of 50 a score of 50 is rejected.
				if (returnedFP != -1 && score > this._threshold)
				{
					_logger.LogInformation($"Score: {score}. Returned FP: {returnedFP}");

					// The matched id is compared with fingerprint InternalId, and the
					// fingerprint's Owner is then matched against employee Id.
					var authorizedFingerprint = _entityProvider.GetFingerprints()
						.FirstOrDefault(fp => fp.InternalId == returnedFP);

					if (authorizedFingerprint == null)
					{
						_logger.LogError("Failed to get fingerprint in db");
						return;
					}

					var authorizedEmployee = _entityProvider.GetEmployees().FirstOrDefault(e =>
						e.Id == authorizedFingerprint.Owner);

					if (authorizedEmployee == null)
					{
						_logger.LogError($"Failed to get employee in cache by owner id {authorizedFingerprint.Owner}");
						return;
					}

					_logger.LogInformation($"Authorized employee card: {authorizedEmployee.Card}, id: {authorizedEmployee.Id}");

					// IsOpenAction is left null and the time is local.
					var employeeAuthorized = new BiometricEventDto
					{
						Employee = authorizedEmployee,
						DateTime = DateTime.Now,
						IsOpenAction = null,
						Controller = this._controller.ControllerEntity
					};

					EmployeeAuthorized?.Invoke(employeeAuthorized);
				}
				else
				{
					_logger.LogWarning($"Score: {score} is not enough. Threshold is {this._threshold}. Looks like {returnedFP} FP. ProcessedFP {ProcessedFP}");

					_notificationService.ShowNotification(NotificationEventType.FingerprintNotRecognized, null);
				}
			}
		});
	}
}
