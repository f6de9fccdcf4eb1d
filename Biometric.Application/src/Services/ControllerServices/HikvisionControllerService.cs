/*
 * Runs the Hikvision terminals for the controller service and turns the access events they send
 * into controller events. A start checks that the terminal is online, configures it step by step
 * and only then keeps its client. Stop disposes the client, and sync requires a kept client.
 * Incoming events are parsed from the raw body and matched to a started terminal by IP address and
 * web port. Their key label is then mapped to a configured action before the event is handed to
 * the controller event handler.
 */
using System.Collections.Concurrent;
using System.IO;
using Biometric.Application.Extensions;
using Biometric.Application.Interfaces;
using Biometric.Application.Models;
using Biometric.Core.Enums;
using Biometric.Core.Exceptions;
using Biometric.Core.Interfaces;
using Biometric.Core.Interfaces.ControllerServices;
using Biometric.Core.Interfaces.Repositories;
using Biometric.Core.Models;
using Biometric.DeviceClient.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Biometric.Application.Services.ControllerServices;

/// <summary>
/// The Hikvision terminals: each started one has a client; the access events they POST become
/// controller events.
/// </summary>
internal sealed class HikvisionControllerService : IHikvisionControllerService
{
    private readonly ILogger<HikvisionControllerService> _logger;
    private readonly IHikvisionControllerClientFactory _clientFactory;
    private readonly IControllerRepository _controllerRepository;
    private readonly IControllerEventHandler _controllerEventHandler;
    /// <summary>
    /// Keyed by internal id; a terminal counts as started only while its client is held here, which
    /// both SyncController and ProcessEvent rely on.
    /// </summary>
    private readonly ConcurrentDictionary<int, HikvisionControllerClient> _clients = new();

    public HikvisionControllerService(ILogger<HikvisionControllerService> logger, IHikvisionControllerClientFactory clientFactory,
        IControllerRepository controllerRepository, IControllerEventHandler controllerEventHandler)
    {
        _logger = logger;
        _clientFactory = clientFactory;
        _controllerRepository = controllerRepository;
        _controllerEventHandler = controllerEventHandler;
    }

    /// <summary>
    /// Sets the terminal up: its name, clock, attendance keys, picture saving, event storage, reader
    /// intervals and the host it sends its events to.
    /// </summary>
    public async Task StartController(Controller controller)
    {
        var client = _clientFactory.Create(controller);
        // An offline terminal throws before any setting is sent to it.
        if (!await client.IsOnline())
            throw new ControllerException($"Terminal {controller} is offline");
        await client.SetDeviceInfo(controller.ExternalId, controller.Title ?? string.Empty);
        await client.UpdateTime();
        await client.EnableButtons();
        await client.SetButtonsConfig();
        await client.EnableSaveRegisteredPicture();
        await client.SetEventStorageSettings();
        await client.SetReaderSettings();
        await client.Reconnect();
        // The client is stored only after every configuration step has succeeded.
        _clients[controller.InternalId] = client;
    }

    public Task StopController(Controller controller)
    {
        // Stopping a terminal that has no client does nothing.
        if (_clients.TryRemove(controller.InternalId, out var client))
            client.Dispose();
        return Task.CompletedTask;
    }

    public async Task SyncController(Controller controller)
    {
        if (!_clients.TryGetValue(controller.InternalId, out var client))
            throw new ControllerException($"Terminal {controller} is not started");
        // The clock is set first, then employees are synchronised before faces.
        await client.UpdateTime();
        await client.SyncControllerAndApplicationEmployeesAsync();
        await client.SyncControllerAndApplicationFacesAsync();
    }

    /// <summary>
    /// The body is the terminal's multipart POST (or its JSON part alone). An access event that names an
    /// employee becomes a controller event of the started terminal at its address, with the action of the
    /// key pressed; other events are passed over. A body without an event throws ArgumentException.
    /// </summary>
    public Task ProcessEvent(string requestBody)
    {
        // Everything before the first brace, such as the multipart headers, is skipped; a body
        // with no brace is read as empty and ends in the null check below.
        var start = requestBody.IndexOf('{');
        AccessControllerEventRoot? root;
        try
        {
            using var reader = new JsonTextReader(new StringReader(start < 0 ? string.Empty : requestBody[start..]));
            // The serializer reads one JSON object and stops, so a multipart boundary or a picture
            // part after the object is not parsed.
            root = JsonSerializer.CreateDefault().Deserialize<AccessControllerEventRoot>(reader);
        }
        catch (JsonException e)
        {
            throw new ArgumentException("The body holds no terminal event", e);
        }
        if (root is null)
            throw new ArgumentException("The body holds no terminal event");

        var accessEvent = root.AccessControllerEvent;
        // The employee number must parse as an int; a missing or non-numeric value is logged and
        // the event is skipped without error.
        if (accessEvent is null || !int.TryParse(accessEvent.EmployeeNoString, out var employeeId))
        {
            _logger.LogInformation("Terminal {ip} sent {eventType} without an employee", root.IpAddress, root.EventType);
            return Task.CompletedTask;
        }

        // Every event deserialises the settings of each started, undeleted Hikvision controller
        // and takes the first whose Ip and WebPort equal the event's address and port.
        var (controller, settings) = _controllerRepository.GetAllControllers()
            .Where(c => c.ControllerModel == ControllerModelEnum.HikVision && !c.IsDeleted && _clients.ContainsKey(c.InternalId))
            .Select(c => (c, JsonConvert.DeserializeObject<HikvisionControllerConnectionProperties>(c.Settings)!))
            .FirstOrDefault(c => c.Item2.Ip == root.IpAddress && c.Item2.WebPort == root.PortNo);
        // When nothing matches, the default tuple leaves controller null.
        if (controller is null)
        {
            _logger.LogWarning("Event of terminal {ip}:{port}, which is not started", root.IpAddress, root.PortNo);
            return Task.CompletedTask;
        }

        // A label is compared with its first letter lowercased, so a label Xyz matches the status
        // "xyz"; with no match the action is None.
        var button = settings.Buttons?.FirstOrDefault(b => b.Label.ToString().FirstCharToLowerCase() == accessEvent.AttendanceStatus);
        _controllerEventHandler.HandleEvent(new ControllerEvent
        {
            ControllerExternalId = controller.ExternalId,
            EmployeeExternalId = employeeId,
            ActionType = button?.ActionType ?? ControllerEventActionType.None,
            EventTime = new DateTimeOffset(root.DateTime),
            SerialNumber = accessEvent.SerialNo,
            RawData = JsonConvert.SerializeObject(root),
        });
        return Task.CompletedTask;
    }
}
