/*
 * Drives each controller kind through the desktop app's own host. Commands go through MediatR, and
 * the results are read back from the repositories and from the server through IClient. Devices are
 * simulated locally: JSON posts to the app's listener, a HikvisionTerminal host with its own event
 * port, and a folder watched by ZKFPEngX. StartLoggedIn seeds everything before the host starts,
 * so each test using it has employee 5 holding both edit rights and employee 6 holding none.
 * Effects that arrive later are awaited with DesktopApp.WaitFor, and ControllerService.Activate is
 * called directly to get past starting.
 */
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using Biometric.ApiClient;
using Biometric.Application.Requests.Controllers.Command.CreateHikvisionController;
using Biometric.Application.Requests.Controllers.Command.CreateIronLogicController;
using Biometric.Application.Requests.Controllers.Command.CreateZKController;
using Biometric.Application.Requests.Controllers.Command.DeleteController;
using Biometric.Application.Requests.Controllers.Command.EditHikvisionController;
using Biometric.Application.Requests.Controllers.Command.StartController;
using Biometric.Application.Requests.Controllers.Command.StopController;
using Biometric.Application.Requests.Controllers.Command.SynchronizeAllControllers;
using Biometric.Application.Requests.Controllers.Command.SynchronizeController;
using Biometric.Application.Requests.Controllers.Request.GetControllerActiveStatus;
using Biometric.Application.Requests.Controllers.Command.EditIronLogicController;
using Biometric.Application.Requests.Controllers.Command.EditZKController;
using Biometric.Application.Requests.TerminalGroupSettings.Command.EditTerminalGroupSetting;
using Biometric.Application.Interfaces;
using Biometric.Application.Services;
using Biometric.Application.Services.ControllerServices;
using Biometric.Application.UI.Model;
using Biometric.Core.Authorization;
using Biometric.Core.Enums;
using Biometric.Core.Interfaces.ControllerServices;
using Biometric.Core.Interfaces.EventProcessors;
using Biometric.Core.Interfaces.Repositories;
using Biometric.Core.Models;
using Biometric.DeviceClient;
using Biometric.DeviceClient.Models;
using Biometric.Stubs;
using Biometric.Tests.WebApi;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using ZKFPEngXControl;

namespace Biometric.Tests.Application;

/// <summary>
/// The controller jobs, each from the app's start. Starting a controller takes its licence, which the
/// server stand-in always refuses: what runs after the licence step begins behind it (ControllerService.Activate).
/// </summary>
[Collection("Desktop app devices")]
public class ControllerTests
{
    /// <summary>
    /// Rights 1 and 2 are saved with their modes. Employee 5's Admin role holds both; employee 6's
    /// Cook role is empty. The host starts only after seeding, so its services begin with this data
    /// in place.
    /// </summary>
    private static async Task<DesktopApp> StartLoggedIn()
    {
        var app = new DesktopApp();
        app.SeedLogin();
        app.Get<IAccessRightRepository>().Save(new AccessRight { Id = 1, Mode = "BIO_POS_CONTROLLER_EDIT", Description = "" });
        app.Get<IAccessRightRepository>().Save(new AccessRight { Id = 2, Mode = "BIO_POS_ORG_SETTINGS_EDIT", Description = "" });
        app.SeedEmployee(5, new Role { Id = 2, Name = "Admin", AccessRights = [new() { Id = 1, Mode = "", Description = "" }, new() { Id = 2, Mode = "", Description = "" }] });
        app.SeedEmployee(6, new Role { Id = 3, Name = "Cook", AccessRights = [] });
        await app.Host.StartAsync();
        return app;
    }

    /// <summary>
    /// An open attendance is one with no CloseTime. null covers both an employee who is off shift
    /// and one with no attendance at all.
    /// </summary>
    private static Attendance? OpenAttendance(DesktopApp app, int employee) =>
        app.Get<IAttendanceRepository>().GetAttendancesByEmployeeId(employee).FirstOrDefault(a => a.CloseTime is null);

    [Fact]
    public async Task IronLogicControllerIsCreatedGrantsKnownCardsAndItsEventsOpenAttendances()
    {
        await using var app = await StartLoggedIn();
        var mediator = app.Get<IMediator>();
        CreateIronLogicControllerCommand Create(string title, string address) => new() { Title = title, Address = address, Login = "z5rweb", Password = "pass" };

        // Four cases: a blank title, an address that is not an IP, a valid controller, and the
        // same address again under a new title, which counts as a duplicate.
        Assert.Equal(ControllerEditActionStatusCode.WrongTitle, (await mediator.Send(Create(" ", "127.0.0.5"))).Status);
        Assert.Equal(ControllerEditActionStatusCode.WrongAddress, (await mediator.Send(Create("Gate", "gate"))).Status);
        Assert.Equal(ControllerEditActionStatusCode.Succsess, (await mediator.Send(Create("Gate", "127.0.0.5"))).Status);
        Assert.Equal(ControllerEditActionStatusCode.ControllerAlredyExist, (await mediator.Send(Create("Gate 2", "127.0.0.5"))).Status);
        var controller = Assert.Single(app.Get<IControllerRepository>().GetAllControllers());
        // The controller is also posted to the server, and it is saved disabled until it is
        // started.
        Assert.Equal(("Gate", false), (Assert.Single(await app.Get<IClient>().GetControllersAsync()).Title, controller.IsEnabled));

        // Activated directly so the app answers this controller's posts on ListenerPort.
        await app.Get<ControllerService>().Activate(controller);
        using var http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{app.ListenerPort}/") };
        async Task<JsonNode> Post(string messages)
        {
            // Every post wraps its messages in the same type and serial envelope. The reply's
            // messages array is returned, so each call reads the answer to its first message at
            // index 0.
            var response = await http.PostAsync("api/ironlogic/", new StringContent($$"""{"type":"Z5RWEB","sn":44374,"messages":[{{messages}}]}""", Encoding.UTF8, "application/json"));
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return JsonNode.Parse(await response.Content.ReadAsStringAsync())!["messages"]!;
        }
        // power_on from the controller's own address is answered with active 1. Then C5 is granted
        // and C9 refused; C5 is employee 5's card, as the later attendances show.
        Assert.Equal(1, (int)(await Post("""{"id":1,"operation":"power_on","fw":"1.0","conn_fw":"1.0","active":0,"mode":0,"controller_ip":"127.0.0.5"}"""))[0]!["active"]!);
        Assert.Equal(1, (int)(await Post("""{"id":2,"operation":"check_access","card":"C5","reader":1}"""))[0]!["granted"]!);
        Assert.Equal(0, (int)(await Post("""{"id":3,"operation":"check_access","card":"C9","reader":1}"""))[0]!["granted"]!);

        // An edit and a terminal group setting behind the internal authorisation: the card's event is the scan.
        var auth = app.Get<IInternalAuthService>();
        // The wait is registered before the event is posted, so the C5 scan answers the
        // authorisation instead of opening an attendance. Employee 5 holds the controllers right,
        // and OpenAttendance stays null afterwards.
        var access = auth.WaitForAccessGranted(new AccessRequest(new AccessRequestSource { Module = AccessModule.Controllers, AccessMode = AccessMode.Write }));
        await Post($$"""{"id":4,"operation":"events","events":[{"event":4,"card":"C5","time":"{{DateTime.Now.AddMinutes(-5):yyyy-MM-dd HH:mm:ss}}","flag":0}]}""");
        Assert.True(await access.WaitAsync(TimeSpan.FromSeconds(30)));
        var edit = new EditIronLogicControllerCommand { ControllerInternalId = controller.InternalId, Title = "Back gate", Address = "127.0.0.5", Login = "z5rweb", Password = "pass" };
        Assert.Equal(ControllerEditActionStatusCode.Succsess, (await mediator.Send(edit)).Status);
        Assert.Equal("Back gate", Assert.Single(await app.Get<IClient>().GetControllersAsync()).Title);
        Assert.Null(OpenAttendance(app, 5));

        // Group 4 becomes the current terminal group, and an SSID setting is posted to the server
        // for it. UpdateTerminalData then brings it down, so the edit below has a local setting to
        // change.
        app.Seed(SettingName.CurrentTerminalGroupId, "4");
        await app.Get<IClient>().PostTerminalGroupSettingsAsync(new() { Name = TerminalGroupSetting.SSID, Value = "cafe", GroupSetting = 4 });
        await app.Get<DataUpdaterService>().UpdateTerminalData();
        // Not awaited, because the command waits for authorisation. The test waits for
        // IsAccessReqested, posts the card event that answers it, and only then awaits the send.
        var setting = mediator.Send(new EditTerminalGroupSettingCommand { Name = TerminalGroupSetting.SSID, Value = "bar" });
        await DesktopApp.WaitFor(() => auth.IsAccessReqested);
        await Post($$"""{"id":5,"operation":"events","events":[{"event":4,"card":"C5","time":"{{DateTime.Now.AddMinutes(-4):yyyy-MM-dd HH:mm:ss}}","flag":0}]}""");
        await setting;
        // IsSynchronized turning true marks the local setting as pushed, and the server's group 4
        // must then hold exactly the new value.
        await DesktopApp.WaitFor(() => app.Get<ITerminalGroupSettingsRepository>().GetTerminalGroupSettingByName(TerminalGroupSetting.SSID).Result!.IsSynchronized);
        var pushed = Assert.Single((await app.Get<IClient>().GetTerminalGroupSettingsAsync(4)).Settings!);
        Assert.Equal((TerminalGroupSetting.SSID, "bar"), (pushed.Name, pushed.Value));

        // With no authorisation waiting, an employee's events open and close the attendance.
        await Post($$"""{"id":6,"operation":"events","events":[{"event":4,"card":"C5","time":"{{DateTime.Now.AddMinutes(-3):yyyy-MM-dd HH:mm:ss}}","flag":0}]}""");
        await DesktopApp.WaitFor(() => OpenAttendance(app, 5) is not null);

        // Two employees' events in one second are both taken, and the same batch resent is taken as received.
        var time = DateTime.Now.AddMinutes(-2).ToString("yyyy-MM-dd HH:mm:ss");
        // Both cards share one timestamp. The first post closes employee 5's attendance and opens
        // one for employee 6. The identical second post still reports events_success 2 and changes
        // nothing, as the final WaitFor confirms.
        var batch = $$"""{"id":7,"operation":"events","events":[{"event":4,"card":"C5","time":"{{time}}","flag":0},{"event":4,"card":"C6","time":"{{time}}","flag":0}]}""";
        Assert.Equal(2, (int)(await Post(batch))[0]!["events_success"]!);
        Assert.Equal(2, (int)(await Post(batch))[0]!["events_success"]!);
        await DesktopApp.WaitFor(() => OpenAttendance(app, 5) is null && OpenAttendance(app, 6) is not null);

        // A message with an unsupported operation and no type field is answered with 400.
        var unknown = await http.PostAsync("api/ironlogic/", new StringContent("""{"sn":44374,"messages":[{"id":7,"operation":"format_disk"}]}"""));
        Assert.Equal(HttpStatusCode.BadRequest, unknown.StatusCode);
    }

    [Fact]
    public async Task HikvisionTerminalIsCreatedSynchronisedAndItsAccessEventsOpenAndCloseAttendances()
    {
        await using var app = await StartLoggedIn();
        // Two free ports: one for the terminal's web API and one for the endpoint the test posts
        // card events to.
        int port = TerminalServerTests.FreePort(), eventPort = TerminalServerTests.FreePort();
        await using var terminal = HikvisionTerminal.Start(port, eventPort, "admin", "12345");
        var mediator = app.Get<IMediator>();
        CreateHikvisionControllerCommand Create(string title, string address, string password = "12345") =>
            new() { Title = title, Address = address, WebPort = port, ApiPort = 8000, Login = "admin", Password = password, IsSendAddressEnabled = true };

        // A blank title and a non-IP address are refused as before. A wrong password reaches the
        // terminal and comes back as InvalidLoginOrPassword.
        Assert.Equal(ControllerEditActionStatusCode.WrongTitle, (await mediator.Send(Create("", "127.0.0.1"))).Status);
        Assert.Equal(ControllerEditActionStatusCode.WrongAddress, (await mediator.Send(Create("Door", "door"))).Status);
        Assert.Equal(ControllerEditActionStatusCode.InvalidLoginOrPassword, (await mediator.Send(Create("Door", "127.0.0.1", "wrong"))).Status);
        // Created on its screen: the terminal is to be sent the app's address.
        var form = ActivatorUtilities.CreateInstance<HikvisionControllerCreationModel>(app.Host.Services);
        (form.ControllerTitle, form.ControllerAddress, form.WebPort, form.Password) = ("Door", "127.0.0.1", port, "12345");
        await form.CreateController();
        Assert.True(form.IsSuccessful);
        Assert.Equal(ControllerEditActionStatusCode.ControllerAlredyExist, (await mediator.Send(Create("Door", "127.0.0.1"))).Status);
        var controller = Assert.Single(app.Get<IControllerRepository>().GetAllControllers());
        // Settings must hold the serial the terminal reports, its port padded to eight digits
        // after SN. For example, port 5123 gives SN00005123.
        Assert.Contains($"SN{port:D8}", controller.Settings);
        Assert.Contains("\"IsSendAddressEnabled\":true", controller.Settings);
        var edit = new EditHikvisionControllerCommand { ControllerInternalId = controller.InternalId, Title = "Entrance", Address = "127.0.0.1", WebPort = port, ApiPort = 8000, Login = "admin", Password = "12345", IsSendAddressEnabled = true };
        Assert.Equal(ControllerEditActionStatusCode.Succsess, (await mediator.Send(edit)).Status);
        Assert.Equal("Entrance", Assert.Single(await app.Get<IClient>().GetControllersAsync()).Title);

        var id = controller.InternalId;
        // Starting goes through the licence, which is refused. The controller stays inactive, and
        // a NotEnoughControllerLicense notification is raised.
        await mediator.Send(new StartControllerCommand { ControllerInternalId = id });
        Assert.False(await mediator.Send(new GetControllerActiveStatusRequest { ControllerInternalId = id }));
        Assert.Contains(app.Get<INotificationRepository>().GetActualNotifications(), n => n.EventType == NotificationEventType.NotEnoughControllerLicense);

        // Once activated, the controller reports active, and both synchronisation commands push
        // the seeded employees 5 and 6 to the terminal.
        await app.Get<ControllerService>().Activate(app.Get<IControllerRepository>().GetControllerByInternalId(id));
        Assert.True(await mediator.Send(new GetControllerActiveStatusRequest { ControllerInternalId = id }));
        await mediator.Send(new SynchronizeControllerCommand { ControllerInternalId = id });
        await mediator.Send(new SynchronizeAllControllersCommand());
        var device = new HikvisionClient("127.0.0.1", port, "admin", "12345", 10);
        var users = await device.SearchEmployee(new SearchEmp { UserInfoSearchCond = new UserInfoSearchCond { SearchID = "1", MaxResults = 30 } });
        Assert.Equal(["5", "6"], users.UserInfoSearch!.UserInfo!.Select(u => u.EmployeeNo));
        // Synchronisation also renames the device to a number joined by a dash to the edited
        // title.
        Assert.Equal("1-Entrance", terminal.Services.GetRequiredService<HikvisionDevice>().DeviceName);

        // The card is enrolled at the terminal; keys 1 and 2 are the default open and close buttons.
        await device.SendEmployeeCard("5", "555");
        using var http = new HttpClient();
        // The terminal's event endpoint takes a card and a key. The status 200 in the body shows
        // the event was accepted.
        Assert.Contains("\"status\":200", await (await http.PostAsync($"http://127.0.0.1:{eventPort}/event?card=555&key=1", null)).Content.ReadAsStringAsync());
        await DesktopApp.WaitFor(() => OpenAttendance(app, 5) is not null);
        await http.PostAsync($"http://127.0.0.1:{eventPort}/event?card=555&key=2", null);
        await DesktopApp.WaitFor(() => OpenAttendance(app, 5) is null);
        // An open followed by a close leaves one attendance record, not two.
        Assert.Single(app.Get<IAttendanceRepository>().GetAttendancesByEmployeeId(5));

        // A body that is not an event is refused at the app's own listener.
        var bad = await http.PostAsync($"http://127.0.0.1:{app.ListenerPort}/api/hikvision/", new StringContent("not an event"));
        Assert.Equal(HttpStatusCode.BadRequest, bad.StatusCode);

        // Stopping deactivates the controller. Deleting is soft locally, since the record stays
        // with IsDeleted set, while the server's default list becomes empty.
        await mediator.Send(new StopControllerCommand { ControllerInternalId = id });
        Assert.False(await mediator.Send(new GetControllerActiveStatusRequest { ControllerInternalId = id }));
        await mediator.Send(new DeleteControllerCommand { ControllerInternalId = id });
        Assert.True(Assert.Single(app.Get<IControllerRepository>().GetAllControllers()).IsDeleted);
        Assert.Empty(await app.Get<IClient>().GetControllersAsync());
    }

    [Fact]
    public async Task ZKSensorIsCreatedAndItsScansOpenAttendancesRegisterTemplatesAndAuthorise()
    {
        // The sensor is a folder named by its serial number; a finger is an image put into it.
        var sensor = Directory.CreateTempSubdirectory("SN-ZK").FullName;
        // Points ZKFPEngX at the folder for this test. The finally clears the variable so later
        // tests start without it.
        Environment.SetEnvironmentVariable(ZKFPEngX.ScanFolderSetting, sensor);
        try
        {
            await using var app = await StartLoggedIn();
            // The image is kept beside the folder, not in it, so it counts as a scan only when
            // copied in.
            var finger = Path.Combine(Path.GetDirectoryName(sensor)!, Path.GetFileName(sensor) + ".png");
            using (var image = new Image<L8>(64, 64))
            {
                for (var x = 0; x < 64; x++)
                    for (var y = 0; y < 64; y++)
                        image[x, y] = new L8((byte)((x * 4 + y * y) % 256));
                image.SaveAsPng(finger);
                var template = new byte[32 * 32];
                // The template is the image shrunk to 32×32, which is 1024 grey bytes. It is saved
                // as employee 5's fingerprint, so a scan of the same image matches him.
                image.Clone(i => i.Resize(32, 32)).CopyPixelDataTo(template);
                await app.Get<IEmployeeRepository>().SaveFingerprintByEmployee(new Fingerprint { Id = 1, Number = 1, FingerprintData = Convert.ToBase64String(template), EmployeeExternalId = 5 });
            }
            var mediator = app.Get<IMediator>();
            // Threshold 40 is refused and 60 accepted, a blank title is refused, and a second
            // sensor with the same title counts as a duplicate.
            Assert.Equal(ControllerEditActionStatusCode.IncorrectThreshold, (await mediator.Send(new CreateZKControllerCommand { Title = "Sensor", Threshold = 40 })).Status);
            Assert.Equal(ControllerEditActionStatusCode.WrongTitle, (await mediator.Send(new CreateZKControllerCommand { Title = " ", Threshold = 60 })).Status);
            Assert.Equal(ControllerEditActionStatusCode.Succsess, (await mediator.Send(new CreateZKControllerCommand { Title = "Sensor", Threshold = 60 })).Status);
            Assert.Equal(ControllerEditActionStatusCode.ControllerAlredyExist, (await mediator.Send(new CreateZKControllerCommand { Title = "Sensor", Threshold = 60 })).Status);
            var controller = Assert.Single(app.Get<IControllerRepository>().GetAllControllers());
            Assert.Contains(Path.GetFileName(sensor), controller.Settings);

            await app.Get<ControllerService>().Activate(controller);
            await app.Get<IControllerService>().SynchronizeControllerAsync(controller);
            // Each image copied into the folder under a new name is one scan. The first opens
            // employee 5's attendance, the next yields a template while registration mode is on,
            // and the third answers the waiting authorisation.
            File.Copy(finger, Path.Combine(sensor, "1.png"));
            await DesktopApp.WaitFor(() => OpenAttendance(app, 5) is not null);

            var zk = app.Get<IZKControllerService>();
            Assert.True(await zk.TryEnableRegistrationMode());
            File.Copy(finger, Path.Combine(sensor, "2.png"));
            await DesktopApp.WaitFor(() => app.Get<FingerprintTemplateHandler>().LastTemplate is not null);
            await zk.DisableRegistrationMode();

            var access = app.Get<IInternalAuthService>().WaitForAccessGranted(new AccessRequest(new AccessRequestSource { Module = AccessModule.Controllers, AccessMode = AccessMode.Write }));
            File.Copy(finger, Path.Combine(sensor, "3.png"));
            Assert.True(await access.WaitAsync(TimeSpan.FromSeconds(30)));
            var edit = new EditZKControllerCommand { ControllerInternalId = controller.InternalId, Title = "Hall sensor", Threshold = 80 };
            Assert.Equal(ControllerEditActionStatusCode.Succsess, (await mediator.Send(edit)).Status);
            // The new threshold reaches the server in ConnectionProperties. The attendance opened
            // by the first scan is still open, since the later scans went to registration and
            // authorisation.
            Assert.Contains("\"Threshold\":80", Assert.Single(await app.Get<IClient>().GetControllersAsync()).ConnectionProperties);
            Assert.NotNull(OpenAttendance(app, 5));
        }
        finally
        {
            // Runs even when the app fails to start or an assertion throws.
            Environment.SetEnvironmentVariable(ZKFPEngX.ScanFolderSetting, null);
        }
    }

    [Fact]
    public async Task TheQueueSignalWakesTheWorkersWaitAfterAnEarlierWaitWasGivenUp()
    {
        // The discarded task is a wait that was given up; the second one is the wait actually in
        // use. Notify must complete the current wait, and WhenAny returning it rather than the
        // five-second delay proves that.
        var signal = new EventSignal();
        _ = signal.WaitAsync(CancellationToken.None); // the worker's poll won over this wait
        var current = signal.WaitAsync(CancellationToken.None);
        signal.Notify();
        Assert.Same(current, await Task.WhenAny(current, Task.Delay(TimeSpan.FromSeconds(5))));
    }

    [Fact]
    public async Task ALicenceUsedOverItsTotalRestartsTheControllersAtTheEndOfTheWorkingDay()
    {
        // Built without StartLoggedIn because the host must start only after the day's end is set
        // two seconds ahead. By then a licence with Used 2 over Total 1 is saved and the
        // controller is already active.
        await using var app = new DesktopApp();
        app.SeedLogin();
        app.Seed(SettingName.TimeEndWorkingDate, DateTime.Now.AddSeconds(2).ToString("HH:mm:ss"));
        app.Get<ILicenseRepository>().Save(new License { Id = 1, LicenseCode = LicenseModuleId.GetIDDevice, Total = 1, Used = 2 });
        var controller = new Controller { ExternalId = 7, Title = "Gate", ControllerModel = ControllerModelEnum.IronLogic, Settings = "{}" };
        controller.InternalId = app.Get<IControllerRepository>().Save(controller);
        await app.Get<ControllerService>().Activate(controller);

        await app.Host.StartAsync();
        // Stopped, then started again, which the licence refuses.
        await DesktopApp.WaitFor(() => app.Get<INotificationRepository>().GetActualNotifications().Any(n => n.EventType == NotificationEventType.NotEnoughControllerLicense));
        // The refused restart leaves the controller inactive.
        Assert.False(await app.Get<ControllerService>().IsControllerActive(controller));
    }
}
