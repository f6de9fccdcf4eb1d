/*
 * Sensor scans reach this service through the notificator's event. Each scan becomes the latest
 * picture shown by Image and, once a registration has created the channel, is queued for
 * ExecuteFingerprintAction to read. Both paths of ExecuteFingerprintAction turn every failure into
 * an unsuccessful CommandResult instead of throwing.
 */
using System.IO;
using System.Threading.Channels;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Biometric.ApiClient;
using Biometric.Application.Core.Biometric.Models;
using Biometric.Application.Core.Mapping;
using Biometric.Application.Notifications;
using Biometric.Application.UI.Notificators;
using Biometric.Core.Interfaces.ControllerServices;
using Biometric.Core.Interfaces.Repositories;
using Biometric.Core.Models;
using Microsoft.Extensions.Logging;

namespace Biometric.Application.Core.Services;

/// <summary>
/// Registers an employee's finger on the ZK sensor: in the sensor's registration mode the finger is
/// scanned three times, the last scan's template is sent to the server, stored for the finger and added
/// to the sensor's cache. A finger's removal deletes its prints on the server, in the store and in the cache.
/// </summary>
public sealed class FingerprintRegistrationService : IDisposable
{
    public enum ActionMode
    {
        Register,
        Delete
    }

    private const int ScanCount = 3;
    private readonly ILogger<FingerprintRegistrationService> _logger;
    private readonly IZKControllerService _sensor;
    private readonly IFingerprintTemplateRecivedNotificator _notificator;
    private readonly IEmployeeRepository _employeeRepository;
    private readonly IClient _client;
    private readonly Mapper _mapper;
    private Channel<FingerprintTemplate>? _scans;
    private FingerprintTemplate? _lastScan;

    public event Action? ImageRecived;

    /// <summary>
    /// The last scan's picture (grey levels as the sensor gives them).
    /// </summary>
    public BitmapImage Image
    {
        get
        {
            var image = new BitmapImage();
            // With no scan yet, no buffer or a zero width, an empty uninitialized image comes back
            // instead of throwing.
            if (_lastScan is not { ImageBuffer: not null, Width: > 0 } scan)
                return image;
            var encoder = new BmpBitmapEncoder();
            // Gray8 uses one byte per pixel, so the stride equals Width and the buffer must hold
            // Width times Height bytes, e.g. 40000 for a 200 by 200 scan; the frame is stamped 96
            // dpi.
            encoder.Frames.Add(BitmapFrame.Create(BitmapSource.Create(scan.Width, scan.Height, 96, 96, PixelFormats.Gray8, null, scan.ImageBuffer, scan.Width)));
            var stream = new MemoryStream();
            encoder.Save(stream);
            stream.Position = 0;
            image.BeginInit();
            image.StreamSource = stream;
            image.EndInit();
            return image;
        }
    }

    public FingerprintRegistrationService(ILogger<FingerprintRegistrationService> logger, IZKControllerService sensor,
        IFingerprintTemplateRecivedNotificator notificator, IEmployeeRepository employeeRepository, IClient client, Mapper mapper)
    {
        _logger = logger;
        _sensor = sensor;
        _notificator = notificator;
        _employeeRepository = employeeRepository;
        _client = client;
        _mapper = mapper;
        _notificator.FingerprintTemplateRecived += OnTemplateRecived;
    }

    /// <summary>
    /// True when the ZK sensor is started, so that it can take the scans.
    /// </summary>
    public bool TryInitialize() => _sensor.IsControllerActive;

    public async Task<CommandResult> ExecuteFingerprintAction(Employee employee, int number, ActionMode mode)
    {
        try
        {
            if (mode == ActionMode.Delete)
            {
                // The Single calls throw unless exactly one employee matches, and the catch below
                // turns that into a failed result; only this finger's prints not yet deleted are
                // taken.
                var prints = (await _employeeRepository.GetEmployeesWithFullDataAsync(e => e.InternalId == employee.InternalId).SingleAsync())
                    .Single().Fingerprints.Where(f => f.Number == number && !f.IsDeleted);
                // Each print is deleted on the server first, so a server failure leaves that print
                // untouched in the store and on the sensor.
                foreach (var print in prints)
                {
                    await _client.DeleteFingerprintAsync(_mapper.Map(print));
                    print.IsDeleted = true;
                    await _employeeRepository.SaveFingerprintByEmployee(print);
                    _sensor.RemoveFingerprintTemplate(print);
                }
                return new CommandResult { IsSuccessful = true, Message = "Deleted" };
            }

            // The channel is created before registration mode is enabled, so no scan is lost
            // between the two; scans arriving after a registration stay queued here until the next
            // registration replaces the channel.
            _scans = Channel.CreateUnbounded<FingerprintTemplate>();
            if (!await _sensor.TryEnableRegistrationMode())
                return new CommandResult { IsSuccessful = false, Message = "The ZK sensor is not started" };
            FingerprintTemplate scan;
            try
            {
                // Three scans are read and only the last one's template is kept; if Dispose
                // completes the channel meanwhile, ReadAsync throws and the catch reports a
                // failure.
                for (var i = 1; ; i++)
                {
                    scan = await _scans.Reader.ReadAsync();
                    _logger.LogInformation("Scan {number} of {count} of {employee}'s finger {finger}", i, ScanCount, employee, number);
                    if (i == ScanCount)
                        break;
                }
            }
            finally
            {
                // Registration mode is turned off even when waiting for the scans fails.
                await _sensor.DisableRegistrationMode();
            }

            var fingerprint = new Fingerprint { Number = number, FingerprintData = scan.Template, EmployeeExternalId = employee.ExternalId };
            // The server assigns the id, and the fingerprint keeps it locally.
            fingerprint.Id = (await _client.PostFingerprintAsync(_mapper.Map(fingerprint))).Id;
            fingerprint.IsSyncedToServer = true;
            await _employeeRepository.SaveFingerprintByEmployee(fingerprint);
            // The sensor gets the copy read back from the store by that id rather than the object
            // built here.
            _sensor.AddFingerprintTemplate((await _employeeRepository.GetFingerprintByExternalIdIfExists(fingerprint.Id))!);
            return new CommandResult { IsSuccessful = true, Message = "Registered" };
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Fingerprint {mode} of {employee}'s finger {finger} failed", mode, employee, number);
            return new CommandResult { IsSuccessful = false, Message = e.Message };
        }
    }

    private void OnTemplateRecived(FingerprintTemplateRecivedNotification notification)
    {
        _lastScan = notification.Template;
        // Before the first registration the channel is null, so scans only update the picture.
        _scans?.Writer.TryWrite(notification.Template);
        // The event fires after _lastScan is set, so a handler reading Image gets this scan.
        ImageRecived?.Invoke();
    }

    /// <summary>
    /// Ends a registration that waits for scans, and stops listening to the sensor.
    /// </summary>
    public void Dispose()
    {
        _notificator.FingerprintTemplateRecived -= OnTemplateRecived;
        _scans?.Writer.TryComplete();
    }
}
