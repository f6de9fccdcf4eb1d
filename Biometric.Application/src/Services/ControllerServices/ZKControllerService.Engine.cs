/*
 * Starts and stops the fingerprint engine for one controller, and keeps the engine object, the
 * controller and the initialised flag as shared state. A start first tears down any earlier
 * engine, then brings up a fresh one. It hooks the capture handler only after init and the serial
 * check both pass, and any failure tears the engine down again before the exception is rethrown.
 */
using Biometric.Core.Exceptions;
using Biometric.Core.Models;
using Microsoft.Extensions.Logging;
using ZKFPEngXControl;

namespace Biometric.Application.Services.ControllerServices;

/// <summary>
/// The fingerprint engine's start and stop: the sensor must be the one the controller was created with.
/// </summary>
internal partial class ZKControllerService
{
    public Task StartController(Controller controller)
    {
        // Starting the controller that is already running does nothing, while any other controller
        // replaces the running one.
        if (IsInitialized && _controller?.InternalId == controller.InternalId)
            return Task.CompletedTask;

        StopController(controller);
        _controller = controller;
        _thresholdFromOrganizationSettings = _settingsProvider.Threshold;
        _ZK = new ZKFPEngXClass { FPEngineVersion = "10" };
        try
        {
            if (_ZK.InitEngine() != 0)
                throw new BiometricException("Can't initiate FP engine! Check the fingerprint sensor.");
            EnsureSerialNumbersMatch();
        }
        catch
        {
            StopController(controller);
            throw;
        }

        // The handler is subscribed only after a successful start, so a failed start leaves no
        // handler on the engine.
        _ZK.OnCapture += OnCapture;
        IsInitialized = true;
        _logger.LogInformation("ZK controller {controller} started", controller);
        return Task.CompletedTask;
    }

    public Task StopController(Controller controller)
    {
        if (_ZK is not null)
        {
            _ZK.OnCapture -= OnCapture;
            _ZK.CancelCapture();
            _ZK.FreeFPCacheDB(_zkDBHandle);
            _ZK.EndEngine();
        }

        _ZK = null;
        _controller = null;
        _isRegistrationModeEnabled = false;
        IsInitialized = false;
        return Task.CompletedTask;
    }
}
