/*
 * Answers IronLogic controllers' message batches using the started controllers and the stored
 * employees. StartController and StopController add and remove entries in the active map. A
 * power_on message ties the batch's serial number to a stored controller whose settings IP
 * matches, and later batches find their controller through that tie and the active map. Card
 * lookups go to the employee repository, and accepted events go to the event handler.
 */
using System.Collections.Concurrent;
using System.Globalization;
using Biometric.Application.Models;
using Biometric.Core.Enums;
using Biometric.Core.Interfaces;
using Biometric.Core.Interfaces.ControllerServices;
using Biometric.Core.Interfaces.Repositories;
using Biometric.Core.Models;
using Biometric.Infrastructure.IronLogic.Models.Controller;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Biometric.Application.Services.ControllerServices;

/// <summary>
/// The IronLogic controllers, which POST their messages to the terminal server and take the answers from
/// the response. A controller is known by the serial number it sends, learned from its power-on message
/// (whose address is the controller's); only a started controller is answered as active.
/// </summary>
internal sealed class IronLogicControllerService : IIronLogicControllerService
{
    private readonly ILogger<IronLogicControllerService> _logger;
    private readonly IControllerRepository _controllerRepository;
    private readonly IEmployeeRepository _employeeRepository;
    private readonly IControllerEventHandler _controllerEventHandler;
    /// <summary>
    /// Started controllers by InternalId. A controller missing here is answered as inactive, and
    /// its cards and events are refused.
    /// </summary>
    private readonly ConcurrentDictionary<int, Controller> _active = new();
    /// <summary>
    /// Maps a serial number to an InternalId and is written only on power_on. An entry stays after
    /// its controller stops, but it then resolves to null in _active.
    /// </summary>
    private readonly ConcurrentDictionary<string, int> _serialNumbers = new();

    public IronLogicControllerService(ILogger<IronLogicControllerService> logger, IControllerRepository controllerRepository,
        IEmployeeRepository employeeRepository, IControllerEventHandler controllerEventHandler)
    {
        _logger = logger;
        _controllerRepository = controllerRepository;
        _employeeRepository = employeeRepository;
        _controllerEventHandler = controllerEventHandler;
    }

    public Task StartController(Controller controller)
    {
        // Starting the same InternalId again replaces the stored object.
        _active[controller.InternalId] = controller;
        return Task.CompletedTask;
    }

    public Task StopController(Controller controller)
    {
        // The serial number tie is kept, so a restart is found again without a new power_on.
        _active.TryRemove(controller.InternalId, out _);
        return Task.CompletedTask;
    }

    /// <summary>
    /// The controller asks for each card as it is read (check_access), so it keeps nothing to synchronise.
    /// </summary>
    public Task SyncController(Controller controller) => Task.CompletedTask;

    /// <summary>
    /// Answers each message of the batch: power_on with set_active, check_access with granted (1 for the
    /// card of an employee), events with events_success after passing on each employee's event; ping needs
    /// no answer. An unknown operation or a body that is no message batch throws ArgumentException.
    /// </summary>
    public async Task<object> ProcessEvent(string requestBody)
    {
        JObject request;
        try
        {
            request = JObject.Parse(requestBody);
        }
        catch (JsonException e)
        {
            throw new ArgumentException("The body is no IronLogic message", e);
        }

        var serialNumber = (string?)request["sn"] ?? string.Empty;
        // Null when the serial number was never tied to a controller or its controller is not
        // started.
        var controller = _serialNumbers.TryGetValue(serialNumber, out var known) ? _active.GetValueOrDefault(known) : null;
        var answers = new List<object>();
        // A batch without messages gets an empty answer list.
        foreach (var message in request["messages"] ?? new JArray())
        {
            // A message without an id is answered with id 0.
            var id = (int?)message["id"] ?? 0;
            switch ((string?)message["operation"])
            {
                case "power_on":
                    var powerOn = message.ToObject<PowerOnMessage>()!;
                    // Takes the first stored IronLogic controller that is not deleted and whose
                    // settings IP equals the IP in the message. Every controller's settings are
                    // deserialized on each power_on.
                    var stored = _controllerRepository.GetAllControllers().FirstOrDefault(c => c.ControllerModel == ControllerModelEnum.IronLogic && !c.IsDeleted
                        && JsonConvert.DeserializeObject<IronLogicControllerConnectionProperties>(c.Settings)?.Ip == powerOn.ControllerIp);
                    // With no match, an earlier tie of this serial number stays in place.
                    if (stored is not null)
                        _serialNumbers[serialNumber] = stored.InternalId;
                    // The rest of this batch uses this controller, so a power_on placed first
                    // decides access for the messages after it.
                    controller = stored is null ? null : _active.GetValueOrDefault(stored.InternalId);
                    answers.Add(new { id, operation = "set_active", active = controller is null ? 0 : 1, online = 1 });
                    break;
                case "ping":
                    break;
                case "check_access":
                    // Cards at an unknown or stopped controller are refused without a lookup.
                    var employee = controller is null ? null : await FindEmployeeByCard((string?)message["card"]);
                    _logger.LogInformation("Card {card} at controller {sn}: {granted}", (string?)message["card"], serialNumber, employee is not null);
                    answers.Add(new { id, operation = "check_access", granted = employee is null ? 0 : 1 });
                    break;
                case "events":
                    // A missing events list counts as empty.
                    var events = message.ToObject<EventsMessage>()!.Events ?? [];
                    // Events whose card has no employee are skipped, and so is every event at an
                    // unknown or stopped controller. A time not in the exact format throws
                    // FormatException and ends the batch.
                    foreach (var node in events)
                        if (controller is not null && await FindEmployeeByCard(node.Card) is { } owner)
                            _controllerEventHandler.HandleEvent(new ControllerEvent
                            {
                                ControllerExternalId = controller.ExternalId,
                                EmployeeExternalId = owner.ExternalId,
                                EventTime = DateTime.ParseExact(node.Time, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                                RawData = JsonConvert.SerializeObject(node),
                            });
                    // The count covers every event received, skipped ones included. For example, 3
                    // events with one unknown card are answered with events_success 3.
                    answers.Add(new { id, operation = "events", events_success = events.Count });
                    break;
                default:
                    throw new ArgumentException($"Unknown IronLogic message {message["operation"]}");
            }
        }

        // The settings come from the controller as resolved after the last message.
        var period = controller is null ? null : JsonConvert.DeserializeObject<IronLogicControllerConnectionProperties>(controller.Settings)?.Period;
        // The date is the server's local time. The interval falls back to 10 when the controller
        // is unknown or stopped, or when its settings have no Period.
        return new { date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), interval = period ?? 10, messages = answers };
    }

    private async Task<Employee?> FindEmployeeByCard(string? card)
    {
        // A null or empty card matches no employee.
        if (string.IsNullOrEmpty(card))
            return null;
        // Batches hold one employee each, so the first batch's element is the match. If no batch
        // arrives, there is no employee.
        await foreach (var batch in _employeeRepository.GetEntitiesInBatchesAsync<Employee>(e => e.Card == card && !e.IsDeleted, 1))
            return batch.FirstOrDefault();
        return null;
    }
}
