/*
 * Drives a ZK fingerprint sensor through its ZKFPEngX engine object. Synchronization loads every
 * active employee fingerprint into a new in-memory cache database on the engine and then starts
 * capture. Each capture callback runs as a fire-and-forget task. In registration mode it hands the
 * template and the finger image to the template handler. Otherwise it identifies the capture
 * against the cache and either raises a controller event for the matched employee or logs,
 * notifies and publishes a recognition error. The engine, the cache handle, the current controller
 * and the registration flag are fields shared by all these paths.
 */
using Biometric.Application.Models;
using Biometric.Application.Notifications.Events;
using Biometric.Core.Exceptions;
using Biometric.Core.Interfaces;
using Biometric.Core.Interfaces.ControllerServices;
using Biometric.Core.Interfaces.Repositories;
using Biometric.Core.Models;
using MediatR;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using ZKFPEngXControl;

namespace Biometric.Application.Services.ControllerServices;

internal partial class ZKControllerService : IZKControllerService
{
    private readonly ILogger<ZKControllerService> _logger;
    private readonly IEmployeeRepository _employeeRepository;
    private readonly IControllerRepository _controllerRepository;
    private readonly IControllerEventHandler _controllerEventHandler;
    private readonly IFingerprintTemplateHandler _fingerprintTemplateHandler;
    private readonly ISettingsProvider _settingsProvider;
    private readonly INotificationService _notificationService;
    private readonly IMediator _mediator;
    private ZKFPEngX? _ZK;
    /// <summary>
    /// Handle of the cache database created in SyncController. Add, remove and identification calls
    /// all pass it, so they depend on a sync having run first.
    /// </summary>
    private int _zkDBHandle;
    private Controller? _controller;
    /// <summary>
    /// When true, captures are handed over as raw templates for enrollment instead of being
    /// identified.
    /// </summary>
    private bool _isRegistrationModeEnabled;
    /// <summary>
    /// Fallback match threshold, used when the controller's own Threshold is below 50.
    /// </summary>
    private int _thresholdFromOrganizationSettings;

    public ZKControllerService(
        ILogger<ZKControllerService> logger,
        IEmployeeRepository employeeRepository,
        IControllerRepository controllerRepository,
        IControllerEventHandler controllerEventHandler,
        IFingerprintTemplateHandler fingerprintTemplateHandler,
        ISettingsProvider settingsProvider,
        INotificationService notificationService,
        IMediator mediator)
    {
        _logger = logger;
        _employeeRepository = employeeRepository;
        _controllerRepository = controllerRepository;
        _controllerEventHandler = controllerEventHandler;
        _fingerprintTemplateHandler = fingerprintTemplateHandler;
        _settingsProvider = settingsProvider;
        _notificationService = notificationService;
        _mediator = mediator;
    }

    public bool IsInitialized { get; private set; }

    public bool IsControllerActive =>
        IsInitialized;

    public bool IsRegistrationModeEnabled => _isRegistrationModeEnabled;

    public async Task SyncController(Controller controller)
    {
        try
        {
            // Yielding returns control to the caller before the controller start and the loading
            // of fingerprints begin.
            await Task.Yield();
            _logger.LogInformation("ZK synchronization started...");
            await StartController(controller);
            // If _ZK is still null after StartController, synchronization fails here and the
            // exception is rethrown to the caller.
            ArgumentNullException.ThrowIfNull(_ZK);
            // Every sync creates a new cache database, and its handle replaces the previous one in
            // _zkDBHandle.
            _zkDBHandle = _ZK.CreateFPCacheDB();

            // Fingerprints arrive as an async stream of batches. A template that
            // AddFingerprintTemplate rejects is only logged, so one bad record does not stop the
            // sync.
            await foreach (var batch in _employeeRepository.GetActiveFingerprintsAsync(100))
            {
                foreach (var fingerprint in batch)
                {
                    AddFingerprintTemplate(fingerprint);
                }
            }

            // Capture starts only after every fetched fingerprint has been offered to the cache,
            // so identification does not run against a partly loaded set.
            _ZK.BeginCapture();
        }
        catch (Exception ex)
        {
            _logger.LogInformation(ex, "Error occured while trying to synchronize ZK controller!");
            throw;
        }

        _logger.LogInformation("ZK synchronization complete!");
    }

    public void AddFingerprintTemplate(Fingerprint fingerprint)
    {
        // A template that contains a space is treated as malformed. It is logged and skipped
        // instead of being sent to the engine.
        if (fingerprint.FingerprintData.Contains(' '))
        {
            _logger.LogError($"Fingerprint {fingerprint} has bad template");
            return;
        }

        // The fingerprint's InternalId is the cache key, and identification later returns it to
        // look the fingerprint up again. Results 0 and 1 are accepted; any other code is logged,
        // not thrown.
        var result = _ZK!.AddRegTemplateStrToFPCacheDB(_zkDBHandle, fingerprint.InternalId, fingerprint.FingerprintData);
        if (result is not 0 and not 1)
        {
            _logger.LogError($"Failed to add fingerprint with Id {fingerprint.Id} to db! Error code: {result}");
        }
    }

    public void RemoveFingerprintTemplate(Fingerprint fingerprint)
    {
        // Unlike adding, removing throws when no engine is set.
        if (_ZK == null) throw new BiometricException("Controller not initialized");

        var result = _ZK.RemoveRegTemplateFromFPCacheDB(_zkDBHandle, fingerprint.InternalId);
        if (result is not 0 and not 1)
        {
            _logger.LogError($"Failed to remove fingerprint with Id {fingerprint.Id} from db! Error code: {result}");
        }
    }

    /// <summary>
    /// Parses the controller's Settings JSON and throws when it is missing or cannot be parsed. It
    /// also throws when an engine exists and its sensor serial number differs from the configured
    /// one. With no engine yet, only the parsing is checked.
    /// </summary>
    private void EnsureSerialNumbersMatch()
    {
        if (_controller == null) throw new BiometricException("Controller are null");
        var connectionParameters = JsonConvert.DeserializeObject<ZKControllerConnectionProperties>(_controller.Settings);
        if (connectionParameters == null)
        {
            throw new BiometricException("Failed to parse connection properties");
        }

        _logger.LogInformation($"Trying to initialize ZK controller {_controller.Title} ({connectionParameters.SerialNumber})");
        if (_ZK != null && _ZK.SensorSN != connectionParameters.SerialNumber)
        {
            throw new BiometricException($"Current ZK controller serial number ({_ZK.SensorSN}) does not match to settings serial number ({connectionParameters.SerialNumber})");
        }
    }

    private void OnCapture(bool actionResult, object template)
    {
        // The work runs on Task.Run and is not awaited, so the engine callback returns at once.
        // Every failure is caught inside, logged and published as ControllerEventProcessError,
        // with external id 0 when no controller is set.
        _ = Task.Run(async () =>
        {
            try
            {
                if (_ZK == null) throw new BiometricException("Controller not initialized");
                if (_controller == null) throw new BiometricException("Controller are null");

                // The controller is reloaded from the repository on each capture, so threshold
                // changes in its settings apply to the next capture.
                var controller = _controllerRepository.GetControllerByInternalId(_controller.InternalId);
                var settings = JsonConvert.DeserializeObject<ZKControllerConnectionProperties>(controller.Settings);
                if (settings == null) throw new BiometricException($"Controller settings are null or empty");

                if (_isRegistrationModeEnabled)
                {
                    _logger.LogInformation("Collected fingerpirnt in registration mode");
                    // In registration mode the template is read from the engine as a string, and
                    // the callback's template argument is not used.
                    var template = _ZK.GetTemplateAsString();

                    // The buffer holds one byte per pixel, so a 300 by 400 image needs 120000
                    // bytes. GetFingerImage fills it through a ref object, which is then cast back
                    // to a byte array.
                    var imageBuffer = new byte[_ZK.ImageWidth * _ZK.ImageHeight];
                    object image = imageBuffer;
                    _ZK.GetFingerImage(ref image);
                    imageBuffer = (byte[])image;

                    var fingerprintTemplate = new FingerprintTemplate()
                    {
                        Template = template,
                        ImageBuffer = imageBuffer,
                        Width = _ZK.ImageWidth,
                        Height = _ZK.ImageHeight,
                    };
                    _fingerprintTemplateHandler.Handle(fingerprintTemplate);
                    // Returning here means registration captures are never identified and never
                    // turn into controller events.
                    return;
                }

                // The controller's own threshold is used only from 50 up. For example, 40 falls
                // back to the organization value, while 60 is used as is.
                var threshold = settings.Threshold >= 50
                    ? settings.Threshold
                    : _thresholdFromOrganizationSettings;

                var score = 0;
                var processedFP = 0;
                var returnedFP = _ZK.IdentificationInFPCacheDB(_zkDBHandle, template, ref score, ref processedFP);
                // A match needs a returned id other than -1 and a score strictly above the
                // threshold. A score equal to the threshold is treated as not recognized.
                if (returnedFP != -1 && score > threshold)
                {
                    _logger.LogInformation($"Score: {score}. Returned FP: {returnedFP}");
                    var authorizedFingerprint = await _employeeRepository.GetFingerprintByInternalId(returnedFP);

                    _logger.LogInformation("Authorized employee id: {employeeInternalId}, external id: {employeeExternalId}",
                        authorizedFingerprint.EmployeeInternalId,
                        authorizedFingerprint.EmployeeExternalId);

                    // The event carries only external ids and the current local time with its
                    // offset, with no fingerprint data.
                    var controllerEvent = new ControllerEvent()
                    {
                        ControllerExternalId = controller.ExternalId,
                        EmployeeExternalId = authorizedFingerprint.EmployeeExternalId,
                        EventTime = DateTimeOffset.Now,
                    };
                    _controllerEventHandler.HandleEvent(controllerEvent);
                }
                else
                {
                    _logger.LogWarning($"Score: {score} is not enough. Threshold is {threshold}. Looks like {returnedFP} FP. ProcessedFP {processedFP}");
                    _notificationService.SendNotification(Biometric.Core.Enums.NotificationEventType.FingerprintNotRecognized);
                    // Publish is started without awaiting, so the capture task does not wait for
                    // notification handlers to finish.
                    _ = _mediator.Publish(new FingerprintRecognitionError(controller.ExternalId, score, returnedFP));
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error occured on proccessing fingerprint capture event");
                _ = _mediator.Publish(new ControllerEventProcessError(_controller?.ExternalId ?? 0, ex.Message));
            }
        });
    }

    /// <summary>
    /// Returns false and changes nothing when no controller is set. Otherwise it routes all later
    /// captures to enrollment until registration mode is disabled.
    /// </summary>
    public Task<bool> TryEnableRegistrationMode()
    {
        if (_controller is null) return Task.FromResult(false);

        _isRegistrationModeEnabled = true;
        _logger.LogInformation("Registration mode enabled");
        return Task.FromResult(true);
    }

    public Task DisableRegistrationMode()
    {
        // With no controller set, the flag is left as it is.
        if (_controller is null) return Task.CompletedTask;

        _isRegistrationModeEnabled = false;
        _logger.LogInformation("Registration mode disabled");
        return Task.CompletedTask;
    }
}
