/*
 * End-to-end tests that build the whole desktop app in process and drive it as the running program
 * would: through host startup, MediatR requests, repositories and the HTTP endpoints of its
 * terminal server. Each test constructs a DesktopApp, optionally with server records keyed by
 * resource name, seeds settings or rows, and starts the host when startup behaviour is under test.
 * It then checks both the local repositories and what the server client returns. Background work,
 * such as terminal registration after login or the controller event queue, is awaited with
 * DesktopApp.WaitFor polling a condition instead of a fixed delay.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text;
using Biometric.ApiClient;
using Biometric.Application.Requests.Attendances.Command.EditAttendanceCloseTime;
using Biometric.Application.Requests.Attendances.Request.GetAttendance;
using Biometric.Application.Requests.Attendances.Request.GetAttendanceList;
using Biometric.Application.Requests.Login.Command.Login;
using Biometric.Application.Requests.TerminalGroupSettings.Request.GetTerminalGroupSettings;
using Biometric.Application.Services;
using Biometric.Application.Services.ControllerServices;
using Biometric.Core.Enums;
using Biometric.Core.Interfaces;
using Biometric.Core.Interfaces.Repositories;
using Biometric.Core.Models;
using MediatR;

namespace Biometric.Tests.Application;

public class DesktopAppTests
{
    /// <summary>
    /// Shared by the tests so that a group saved locally and a group served as
    /// "terminal_group/group" carry the same uuid.
    /// </summary>
    private static readonly Guid GroupUuid = Guid.NewGuid();

    [Fact]
    public async Task StartRegistersTheLoggedInTerminalAndOpensTheTerminalServer()
    {
        await using var app = new DesktopApp();
        // Stored credentials and the initial-login flag set to "True" mean the host's start is
        // expected to register a terminal with no LoginCommand sent.
        app.Seed(SettingName.Login, "admin");
        app.Seed(SettingName.Password, "secret");
        app.Seed(SettingName.IsSuccessfulInitialLogin, "True");
        await app.Get<IOrganizationRepository>().SaveTerminalGroupAsync(new TerminalGroup { Id = 3, Name = "Hall", IsActive = true, ExternalId = GroupUuid });

        await app.Host.StartAsync();

        // Exactly one terminal reaches the server, in the locally saved group 3, on the app's
        // listener port and marked main; its id is also kept as the current terminal id.
        var terminal = Assert.Single(await app.Get<IClient>().GetTerminalsAsync().ToListAsync());
        Assert.Equal((3, app.ListenerPort, true), (terminal.Group, terminal.Port, terminal.IsMain));
        Assert.Equal(terminal.Id, app.Get<ISettingsProvider>().CurrnetTerminalId);
        using var http = new HttpClient();
        // A 200 from the ping endpoint shows the terminal server is listening on the same port
        // that was registered.
        Assert.Equal(HttpStatusCode.OK, (await http.PostAsync($"http://127.0.0.1:{app.ListenerPort}/api/mobile/ping", null)).StatusCode);
    }

    [Fact]
    public async Task FirstLoginDownloadsTheOrganisationData()
    {
        // Records link by external ids: employee 5's base_role 2 is the role, whose access_modes
        // [1] name the access right; finger, face and shift 4 all point at employee 5; the shift
        // opened an hour ago has no close time.
        await using var app = new DesktopApp(new()
        {
            ["access_rights"] = [new { id = 1, mode = "ATTENDANCE", description = "Attendance" }],
            ["role"] = [new { id = 2, name = "Cook", access_modes = new[] { 1 }, attendance_max_duration = 480, uuid = Guid.NewGuid() }],
            ["employee"] = [new { id = 5, name = "Ann", card_number = "100", base_role = 2, role = new[] { 2 }, uuid = Guid.NewGuid() }],
            ["finger"] = [new { id = 1, number = 3, fingerprint = "TEMPLATE", employee = 5 }],
            ["face"] = [new { id = 1, face = "MODEL", face_img = "IMAGE", employee = 5 }],
            ["controller"] = [new { id = 9, model = (int)ControllerModelEnum.HikVision, connection_properties = "{}", title = "Door" }],
            ["personalshift"] = [new { id = 4, opened = DateTimeOffset.Now.AddHours(-1), employee = 5, role = 2 }],
            ["organization_settings"] = [new { name = nameof(SettingName.TimeEndWorkingDate), value = "18:00:00" }],
            ["terminal_group/group"] = [new { id = 3, uuid = GroupUuid, name = "Hall", active = true }],
        });
        await app.Host.StartAsync();
        var mediator = app.Get<IMediator>();
        var settings = app.Get<ISettingsProvider>();

        // A whitespace login gives WrongLogin and a wrong password gives WrongLoginOrPassword;
        // neither sets IsSuccessfulInitialLogin.
        Assert.Equal(LoginStatusCode.WrongLogin, (await mediator.Send(new LoginCommand { Login = " ", Password = "secret" })).Status);
        Assert.Equal(LoginStatusCode.WrongLoginOrPassword, (await mediator.Send(new LoginCommand { Login = "admin", Password = "wrong" })).Status);
        Assert.False(settings.IsSuccessfulInitialLogin);

        var result = await mediator.Send(new LoginCommand { Login = "admin", Password = "secret" });
        Assert.Equal((true, LoginStatusCode.Succsess), (result.IsSuccessful, result.Status));
        Assert.True(settings.IsSuccessfulInitialLogin);
        // The terminal id is only set by work that runs after the login returns, so the test waits
        // for it before reading the downloaded data.
        await DesktopApp.WaitFor(() => settings.CurrnetTerminalId is not null);

        // Each assertion traces one served resource into its repository: employee 5 with role
        // Cook, the single active template, the face model, controller 9, shift 4 as an
        // attendance, and "18:00:00" parsed to a TimeOnly.
        var employee = app.Get<IEmployeeRepository>().GetEmployeeByExternalId(5);
        Assert.Equal(("Ann", "Cook"), (employee.Name, employee.Roles.Single().Name));
        Assert.Equal("TEMPLATE", Assert.Single(await app.Get<IEmployeeRepository>().GetActiveFingerprintsAsync().SingleAsync()).FingerprintData);
        Assert.Equal("MODEL", (await app.Get<IEmployeeRepository>().GetLastWritedFaceAsync(5))!.FaceModelData);
        Assert.Equal("Door", app.Get<IControllerRepository>().GetControllerByExternalId(9).Title);
        Assert.Equal(4, Assert.Single(app.Get<IAttendanceRepository>().GetAttendancesByEmployeeId(5)).Id);
        Assert.Equal(new TimeOnly(18, 0), settings.TimeEndWorkingDate);
        // Login after startup still leaves a single terminal on the server.
        Assert.Single(await app.Get<IClient>().GetTerminalsAsync().ToListAsync());
    }

    [Fact]
    public async Task AttendancesAreListedClosedByTheRoleLimitAndEdited()
    {
        await using var app = new DesktopApp();
        // Role 2 allows 60 minutes and the attendance opened three hours ago, so it is already
        // overdue; the attendance's own role carries only the id, so the name Cook in the list
        // comes from the seeded role.
        var employee = app.SeedEmployee(5, new Role { Id = 2, Name = "Cook", MaxAttendanceDuration = 60, AccessRights = [] });
        var opened = DateTimeOffset.Now.AddHours(-3);
        var id = app.Get<IAttendanceRepository>().SaveAttendance(new Attendance { Employee = employee, Role = new Role { Id = 2 }, OpenTime = opened });
        var mediator = app.Get<IMediator>();

        var view = Assert.Single(await mediator.Send(new GetAttendanceListRequest()));
        Assert.Equal((id, "Ann", "Cook", (DateTimeOffset?)null), (view.InternalId, view.EmoloyeeeName, view.RoleName, view.CloseTime));

        // With LimitAttendanceDurationByRoles still off, the processor leaves the overdue
        // attendance open.
        await app.Get<IAttendanceDurationLimitProcessor>().VerifyAndCloseAttendancesAsync();
        Assert.Null((await mediator.Send(new GetAttendanceRequest { AttendanceInternalId = id })).CloseTime);
        app.Get<ISettingsProvider>().LimitAttendanceDurationByRoles = true;
        await app.Get<IAttendanceDurationLimitProcessor>().VerifyAndCloseAttendancesAsync();
        var closed = app.Get<IAttendanceRepository>().GetAttendanceByInternalId(id)!;
        // The close time is open time plus the limit, not the time of the check: three hours ago
        // plus 60 minutes gives two hours ago.
        Assert.Equal((opened.AddMinutes(60), AttendanceCloseReason.RoleDurationLimit), (closed.CloseTime!.Value, closed.CloseReason));

        // The command sets open plus two hours even though that exceeds the 60-minute limit with
        // the setting still on, and the reason becomes ManualEdit.
        await mediator.Send(new EditAttendanceCloseTimeCommand { EmployeeInternalId = employee.InternalId, AttendanceInternalId = id, CloseTime = opened.AddHours(2) });
        Assert.Equal(opened.AddHours(2), (await mediator.Send(new GetAttendanceRequest { AttendanceInternalId = id })).CloseTime);
        Assert.Equal(AttendanceCloseReason.ManualEdit, app.Get<IAttendanceRepository>().GetAttendanceByInternalId(id)!.CloseReason);
    }

    [Fact]
    public async Task MobileEventsOpenAndCloseTheAttendanceOfADownloadedEmployee()
    {
        var roleUuid = Guid.NewGuid();
        var employeeUuid = Guid.NewGuid();
        // The events name the employee and role by uuid, so both are served with fixed uuids.
        await using var app = new DesktopApp(new()
        {
            ["role"] = [new { id = 2, name = "Cook", access_modes = Array.Empty<int>(), uuid = roleUuid }],
            ["employee"] = [new { id = 5, name = "Ann", card_number = "100", base_role = 2, role = new[] { 2 }, uuid = employeeUuid }],
            ["terminal_group/group"] = [new { id = 3, uuid = GroupUuid, name = "Hall", active = true }],
        });
        await app.Host.StartAsync();
        Assert.True((await app.Get<IMediator>().Send(new LoginCommand { Login = "admin", Password = "secret" })).IsSuccessful);
        await DesktopApp.WaitFor(() => app.Get<ISettingsProvider>().CurrnetTerminalId is not null);
        using var http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{app.ListenerPort}/") };
        var mobileId = Guid.NewGuid();
        var opened = DateTimeOffset.Now.AddHours(-1);
        // Every body gets a new pmid but the same attendance id, mobileId, which is the key the
        // repository finds the attendance by.
        object Event(Guid employee, DateTimeOffset? closedAt) => new
        {
            pmid = Guid.NewGuid(),
            attendance = new { id = mobileId, employeeId = employee, roleId = roleUuid, terminalGroupId = Guid.NewGuid(), openedAt = opened, closedAt }
        };

        // With no closedAt, the event opens the attendance, its role resolved to Cook through
        // roleUuid.
        Assert.Equal(HttpStatusCode.OK, (await http.PostAsJsonAsync("api/mobile/processevent", Event(employeeUuid, null))).StatusCode);
        var open = app.Get<IAttendanceRepository>().GetAttendanceByMobileId(mobileId)!;
        Assert.Equal(("Cook", (DateTimeOffset?)null), (open.Role!.Name, open.CloseTime));

        // The same mobile id with closedAt 30 minutes after opening closes it with reason
        // MobileEvent.
        Assert.Equal(HttpStatusCode.OK, (await http.PostAsJsonAsync("api/mobile/processevent", Event(employeeUuid, opened.AddMinutes(30)))).StatusCode);
        var closed = app.Get<IAttendanceRepository>().GetAttendanceByMobileId(mobileId)!;
        Assert.Equal((opened.AddMinutes(30), AttendanceCloseReason.MobileEvent), (closed.CloseTime!.Value, closed.CloseReason));

        // An employee uuid that was never downloaded is answered with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await http.PostAsJsonAsync("api/mobile/processevent", Event(Guid.NewGuid(), null))).StatusCode);
    }

    [Fact]
    public async Task DeviceEventsPushTheirAttendanceAndOneMadeWhileTheServerWasDownGoesWithTheNextSynchronisation()
    {
        await using var app = new DesktopApp(new()
        {
            ["role"] = [new { id = 2, name = "Cook", access_modes = Array.Empty<int>() }],
            ["employee"] = [new { id = 5, name = "Ann", card_number = "C5", base_role = 2, role = new[] { 2 } }],
        });
        app.SeedLogin();
        app.SeedEmployee(5, new Role { Id = 2, Name = "Cook", AccessRights = [] });
        // The server is stopped before the host starts, so the first card read happens while
        // nothing can be pushed.
        await app.StopServer();
        await app.Host.StartAsync();
        var controller = new Controller { ExternalId = 7, Title = "Gate", ControllerModel = ControllerModelEnum.IronLogic, Settings = """{"Ip":"127.0.0.5"}""" };
        controller.InternalId = app.Get<IControllerRepository>().Save(controller);
        await app.Get<ControllerService>().Activate(controller);
        using var http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{app.ListenerPort}/") };
        Task Post(string message) => http.PostAsync("api/ironlogic/", new StringContent($$"""{"sn":1,"messages":[{{message}}]}""", Encoding.UTF8, "application/json"));
        // The power_on message carries the same controller_ip as the controller's Settings.
        await Post("""{"id":1,"operation":"power_on","controller_ip":"127.0.0.5"}""");
        // Each Read uses minutes and then decrements it: 10, 9 and 8 minutes ago, so the three
        // events are in order.
        var minutes = 10;
        // A read of the card opens the employee's attendance or closes the open one; the queue's worker has then handled it.
        async Task Read()
        {
            await Post($$"""{"id":2,"operation":"events","events":[{"event":4,"card":"C5","time":"{{DateTime.Now.AddMinutes(-minutes--):yyyy-MM-dd HH:mm:ss}}","flag":0}]}""");
            // The polled condition blocks on the repository task with .Result.
            await DesktopApp.WaitFor(() => !app.Get<IControllerEventRepository>().GetPendingEventsForController(controller.InternalId).Result.Any());
        }
        var attendances = app.Get<IAttendanceRepository>();
        // The newest local attendance, by the highest InternalId.
        Attendance Last() => attendances.GetAttendancesByEmployeeId(5).MaxBy(a => a.InternalId)!;
        async Task<List<int>> Server() => await app.Get<IClient>().GetAttendancesPartialAsync(false).Select(a => a.Id).ToListAsync();

        await Read();
        // Made while the server was down, the attendance has no server Id (0) and is not pushed.
        Assert.Equal((0, false), (Last().Id, Last().IsPushedToAcs));
        app.StartServer();
        // The next synchronisation pushes it: the same single row now has a server Id and the
        // flag, and the server holds exactly that id.
        await app.Get<DataUpdaterService>().UpdateData(true);
        var posted = Assert.Single(attendances.GetAttendancesByEmployeeId(5));
        Assert.True(posted.IsPushedToAcs);
        Assert.Equal([posted.Id], await Server());

        // The second read closes that attendance, and the push updates the server's record instead
        // of adding one, so its Closed equals the local close time.
        await Read();
        var closed = (await app.Get<IClient>().GetAttendancesPartialAsync(false).SingleAsync()).Closed;
        Assert.Equal((posted.Id, Last().CloseTime, true), (Last().Id, closed, Last().IsPushedToAcs));

        // The third read opens a new attendance, pushed at once, and the server lists both ids in
        // order.
        await Read();
        Assert.Equal((null, true), (Last().CloseTime, Last().IsPushedToAcs));
        Assert.Equal([posted.Id, Last().Id], await Server());
    }

    [Fact]
    public async Task TerminalGroupSettingsAreRead()
    {
        await using var app = new DesktopApp();
        await app.Get<ITerminalGroupSettingsRepository>().Save(new TerminalGroupSetting { Name = TerminalGroupSetting.SSID, Value = "cafe" });

        // The setting saved in the repository comes back through the request with its name and
        // value.
        var setting = Assert.Single(await app.Get<IMediator>().Send(new GetTerminalGroupSettingsRequest()));
        Assert.Equal((TerminalGroupSetting.SSID, "cafe"), (setting.Name, setting.Value));
    }
}
