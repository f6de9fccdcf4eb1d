/*
 * Drives the desktop app's screens through the view models that MainWindowViewModel holds, as a
 * user would: executing their commands, setting bound properties and reading the lists they show.
 * Most tests start from LoggedIn, so the window opens directly on its screens, reached by index in
 * main.Screens, while detail views appear as main.CurrentView. The login test instead starts the
 * host and walks from the login view through the group choice. Asynchronous results are awaited
 * with DesktopApp.WaitFor. Some tests also stand up local HTTP servers or point environment
 * settings at temporary folders, restoring them in finally blocks.
 */
using Biometric.ApiClient;
using Biometric.Application.Interfaces;
using Biometric.Application.UI.Model;
using Biometric.Application.UI.Model.Attendances;
using Biometric.Application.UI.Model.Employees;
using Biometric.Application.UI.Model.Information;
using Biometric.Application.UI.ViewModel;
using Biometric.Application.UI.ViewModel.Attendances;
using Biometric.Application.UI.ViewModel.Login;
using Biometric.Core.Enums;
using Biometric.Core.Interfaces;
using Biometric.Core.Interfaces.Repositories;
using Biometric.Core.Models;
using Biometric.Application.Core.Services;
using Biometric.Application.Requests.Settings.Request.GetSettingList;
using Biometric.Application.Services.ControllerServices;
using Biometric.Core.Interfaces.ControllerServices;
using Biometric.Core.Interfaces.EventProcessors;
using Biometric.Stubs;
using Biometric.Tests.WebApi;
using Biometric.UI.Common;
using MediatR;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using System.IO.Compression;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using ZKFPEngXControl;

namespace Biometric.Tests.Application;

/// <summary>
/// The desktop app's screens as the main window's view model, from the composition root, opens them.
/// The screen models share the app's static service locator, and the ZK sensor is a process-wide
/// setting, so these tests run one after another and apart from the controller tests.
/// </summary>
[Collection("Desktop app devices")]
public class ScreenTests
{
    /// <summary>An app that is logged in and has its terminal group: the window opens on the main screens.</summary>
    private static (DesktopApp, MainWindowViewModel) LoggedIn(Dictionary<string, object[]>? serverData = null)
    {
        // The login, group 3 and terminal 1 are written before MainWindowViewModel is resolved, so
        // no login or group choice comes first.
        var app = new DesktopApp(serverData);
        app.SeedLogin();
        app.Seed(SettingName.CurrentTerminalGroupId, "3");
        app.Seed(SettingName.CurrentTerminalId, "1");
        return (app, app.Get<MainWindowViewModel>());
    }

    [Fact]
    public async Task LoginRefusesThenDownloadsTheDataAndTheChosenGroupOpensTheMainScreens()
    {
        // Two groups are served, and the SSID setting belongs to group 4 through group_setting, so
        // only choosing Bar should bring bar-wifi.
        await using var app = new DesktopApp(new()
        {
            ["organization"] = [new { id = 1, name = "Cafe", network_name = "Net" }],
            ["terminal_group/group"] = [new { id = 3, uuid = Guid.NewGuid(), name = "Hall", active = true }, new { id = 4, uuid = Guid.NewGuid(), name = "Bar", active = true }],
            ["terminal_group/settings"] = [new { id = 7, name = "SSID", value = "bar-wifi", group_setting = 4 }],
        });
        await app.Host.StartAsync();
        var settings = app.Get<ISettingsProvider>();
        var main = app.Get<MainWindowViewModel>();

        // Minimising leaves Icon state with no view; OpenCommand shows a login view again, and
        // that instance is used below.
        Assert.IsType<LoginViewModel>(main.CurrentView);
        ((LoginViewModel)main.CurrentView).MinimizeView.Execute(null!);
        Assert.Equal((ApplicationState.Icon, null), (main.State, main.CurrentView));
        main.OpenCommand.Execute(null);
        var login = Assert.IsType<LoginViewModel>(main.CurrentView);
        async Task<string?> LogIn(string name, string password)
        {
            (login.Message, login.Login, login.Password) = (null, name, password);
            login.LoginCommand.Execute(null);
            await DesktopApp.WaitFor(() => login.Message != null);
            return login.Message;
        }
        Assert.Equal("Enter the login", await LogIn(" ", "secret"));
        Assert.Equal("Wrong login or password", await LogIn("admin", "wrong"));
        Assert.Equal("Logged in", await LogIn("admin", "secret"));

        // The wait requires the loaded group list as well as the selection view.
        await DesktopApp.WaitFor(() => main.CurrentView is TerminalGroupSelectionViewModel { TerminalGroups: not null });
        var selection = (TerminalGroupSelectionViewModel)main.CurrentView!;
        Assert.Equal(("Cafe", "Net", 2), (selection.OrganizationName, selection.NetworkName, selection.TerminalGroups.Count));
        await selection.ConfirmCommand.ExecuteAsync(selection.TerminalGroups.Single(g => g.Name == "Bar"));

        // Confirming closes the view, sets TerminalGroupSelected and stores group 4; the current
        // terminal on the server is then in group 4, and SettingsGroupId is recorded as "4" beside
        // the SSID of group 4 only.
        Assert.Equal((ApplicationState.TerminalGroupSelected, null, 4), (main.State, main.CurrentView, settings.CurrnetTerminalGroupId));
        var terminals = await app.Get<IClient>().GetTerminalsAsync().ToListAsync();
        Assert.Equal(4, terminals.Single(t => t.Id == settings.CurrnetTerminalId).Group);
        var groupSettings = app.Get<ITerminalGroupSettingsRepository>();
        Assert.Equal(("4", "bar-wifi"), ((await groupSettings.GetTerminalGroupSettingByName(TerminalGroupSetting.SettingsGroupId)).Value, (await groupSettings.GetTerminalGroupSettingByName("SSID")).Value));
        // Attendances is the first main screen; ShowIconViewCommand returns to the icon and
        // empties Screens.
        Assert.IsType<AttendancesModel>(main.Screens[0]);
        main.ShowIconViewCommand.Execute(null);
        Assert.Equal((ApplicationState.Icon, 0), (main.State, main.Screens.Count));
    }

    [Fact]
    public async Task AttendancesAreListedByTheFilterAndACloseTimeIsEdited()
    {
        var (app, main) = LoggedIn();
        await using var _ = app;
        var employee = app.SeedEmployee(5, new Role { Id = 2, Name = "Cook", AccessRights = [] });
        var attendances = app.Get<IAttendanceRepository>();
        // One attendance opened an hour ago is still open, and one from three to two hours ago is
        // closed.
        var open = attendances.SaveAttendance(new Attendance { Employee = employee, OpenTime = DateTimeOffset.Now.AddHours(-1) });
        var closed = attendances.SaveAttendance(new Attendance { Employee = employee, OpenTime = DateTimeOffset.Now.AddHours(-3), CloseTime = DateTimeOffset.Now.AddHours(-2) });
        var screen = Assert.IsType<AttendancesModel>(main.Screens[0]);

        // The default filter shows both; Opened and Closed each leave only the matching one.
        Assert.Equal(2, screen.Attendances.Count());
        screen.Filter = AttendncesFilterType.Opened;
        Assert.Equal(open, Assert.Single(screen.Attendances).InternalId);
        screen.Filter = AttendncesFilterType.Closed;
        Assert.Equal(closed, Assert.Single(screen.Attendances).InternalId);

        // The edit of a close time: a role's maximum duration caps it when the setting is on.
        app.Get<ISettingsProvider>().LimitAttendanceDurationByRoles = true;
        var attendance = attendances.GetAttendanceByInternalId(open)!;
        // The role is set only on this in-memory object, which is what the edit view receives.
        attendance.Role = new Role { Id = 2, Name = "Cook", MaxAttendanceDuration = 30 };
        main.ShowAttendanceEditCommand.Execute(attendance);
        var edit = Assert.IsType<AttendanceItemEditModel>(main.CurrentView);
        // Now is about 60 minutes after opening, past the 30-minute limit, so the saved close time
        // is OpenTime plus 30 minutes.
        edit.EditedCloseTime = DateTime.Now;
        edit.SaveCommand.Execute(null);
        Assert.Equal(attendance.OpenTime.AddMinutes(30), attendances.GetAttendanceByInternalId(open)!.CloseTime);
    }

    [Fact]
    public async Task EmployeesAreListedWithTheirCardAndFaceRegistration()
    {
        var (app, main) = LoggedIn();
        await using var _ = app;
        var employee = app.SeedEmployee(5, new Role { Id = 2, Name = "Cook", AccessRights = [] });
        // A fingerprint for employee 5 and no face gives the row HasFingerprint true and HasFace
        // false.
        await app.Get<IEmployeeRepository>().SaveFingerprintByEmployee(new Fingerprint { Id = 1, Number = 3, FingerprintData = "T", EmployeeExternalId = 5 });

        var row = new EmployeeItemModel(Assert.Single(Assert.IsType<EmployeesModel>(main.Screens[1]).Employees));
        Assert.Equal(("Ann", "Cook", true, false), (row.Employee.Name, row.BaseRoleName, row.HasFingerprint, row.HasFace));
        main.ShowEmployeeCardCommand.Execute(row.Employee);
        var card = Assert.IsType<EmployeeCardModel>(main.CurrentView);
        Assert.Equal(("Ann", "C5", "Cook"), (card.Name, card.Card, card.BaseRole));
        main.ShowFaceRegistrationCommand.Execute(row.Employee);
        Assert.Equal(employee.InternalId, Assert.IsType<FaceRegistrationModel>(main.CurrentView).Employee.InternalId);
        // Back closes the detail view and leaves no CurrentView.
        main.BackCommand.Execute(null);
        Assert.Null(main.CurrentView);
    }

    [Fact]
    public async Task NotificationsAreListed()
    {
        var (app, main) = LoggedIn();
        await using var _ = app;
        app.Get<INotificationRepository>().Save(new Notification { EventType = NotificationEventType.AttendanceOpened, DateTime = DateTime.Now, AdditionalMessage = "hello" });

        // The notification saved in the repository is the single item on the fourth screen.
        Assert.Equal("hello", Assert.Single(Assert.IsType<NotificationsModel>(main.Screens[3]).Notifications).AdditionalMessage);
    }

    [Fact]
    public async Task InformationListsLicencesSynchronisesChecksTheUpdateRulesAndDownloadsTheUpdate()
    {
        // The updates folder lies in the user's application data, here a folder of this test's own.
        var xdgConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        // On Unix, .NET resolves ApplicationData from XDG_CONFIG_HOME, so updates must be computed
        // after the variable is set and lies in the temporary folder.
        var config = Directory.CreateTempSubdirectory("biometric-config").FullName;
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
        var updates = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Biometric", "updates");
        try
        {
            // The served employee is what the synchronisation below is expected to download.
            var (app, main) = LoggedIn(new() { ["employee"] = [new { id = 5, name = "Ann", card_number = "100", role = Array.Empty<int>() }] });
            await using var _ = app;
            app.Get<ILicenseRepository>().Save(new License { Id = 1, LicenseCode = LicenseModuleId.GetIDDevice, Total = 2 });
            var rules = "{\"latest\":\"1.0.0.0\",\"versions\":{}}";
            // The package of the latest build holds this build's assembly: it is unpacked, and not installed over the same version.
            using var package = new MemoryStream();
            // The archive is disposed before package.ToArray, so its entries are complete when
            // served; leaveOpen keeps the stream for that.
            using (var zip = new ZipArchive(package, ZipArchiveMode.Create, true))
            {
                zip.CreateEntryFromFile(typeof(InformationModel).Assembly.Location, "Biometric.Application.dll");
                using var updater = new StreamWriter(zip.CreateEntry("Biometric.Updater.exe").Open());
                updater.Write("updater");
            }
            var repository = WebApplication.Create();
            repository.Urls.Add($"http://127.0.0.1:{app.UpdatePort}");
            repository.MapGet("rules.json", () => rules);
            byte[]? served = null;
            repository.MapGet("Biometric.Application-1.0.1.0.zip", () => served is null ? Results.NotFound() : Results.Bytes(served, "application/zip"));
            await repository.StartAsync();
            await using var __ = repository;
            var information = Assert.IsType<InformationModel>(main.Screens[5]);

            Assert.Equal((LicenseModuleId.GetIDDevice, 2), (Assert.Single(information.Licenses).LicenseCode, information.Licenses.Single().Total));
            // MinValue marks a synchronisation that never ran; the command sets it and downloads
            // employee Ann.
            Assert.Equal(DateTime.MinValue, information.LastSynchronizationDateTime);
            await ((AsyncRelayCommand<object>)information.SynchronizeCommand).ExecuteAsync(null!);
            Assert.NotEqual(DateTime.MinValue, information.LastSynchronizationDateTime);
            Assert.Equal("Ann", app.Get<IEmployeeRepository>().GetEmployeeByExternalId(5).Name);

            await information.CheckForUpdates();
            Assert.False(information.IsUpdateAvaible);
            rules = "{\"latest\":\"1.0.1.0\",\"versions\":{\"1.0.0.0\":\"required\"}}";
            await information.CheckForUpdates();
            Assert.True(information.IsUpdateAvaible);
            // The second press, on a new install: the app's version is recorded, the package downloaded and unpacked.
            // A press while the repository lacks the package keeps nothing of the answer, so the next press downloads it.
            await information.CheckForUpdates();
            // The package is served only from the fourth press on.
            served = package.ToArray();
            await information.CheckForUpdates();
            Assert.Equal("1.0.0.0", app.Get<ISettingsProvider>().ApplicationVersion);
            // Sorted names: both entries of the package were unpacked into the updates folder.
            Assert.Equal(["Biometric.Application.dll", "Biometric.Updater.exe"], Directory.GetFiles(updates).Select(Path.GetFileName).Order());
        }
        finally
        {
            // Restored whatever the outcome, because the variable is process-wide and later tests
            // read it.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", xdgConfig);
            Directory.Delete(config, true);
        }
    }

    [Fact]
    public async Task SettingsAreListedAndEditedBehindAScan()
    {
        var (app, main) = LoggedIn();
        await using var _ = app;
        SeedAdmin(app);
        var settings = Assert.IsType<SettingsViewModel>(main.Screens[4]);
        // Five is the value the settings screen shows once it has loaded.
        await DesktopApp.WaitFor(() => settings.NotificationsTimeout == 5);

        var list = await app.Get<IMediator>().Send(new GetSettingListRequest());
        // The listener port is listed as a string, while Login and Password are left out of the
        // list.
        Assert.Equal(app.ListenerPort.ToString(), list.Single(s => s.Name == nameof(SettingName.ControllerListenerPort)).Value);
        Assert.DoesNotContain(list, s => s.Name is nameof(SettingName.Login) or nameof(SettingName.Password));
        Assert.Equal((app.ListenerPort, true), (settings.ListenerPort, settings.IsNotificationsOn));

        // The window shows the prompt while the edit waits for a scan; the scan's answer closes it.
        var auth = app.Get<IInternalAuthService>();
        settings.NotificationsTimeout = 9;
        await DesktopApp.WaitFor(() => main.IsAccessRequested);
        // Employee 6's role has no rights, so the scan closes the prompt without applying 9; the
        // value is set again to start a new request, and employee 5's scan applies it.
        await Scan(auth, 6);
        Assert.False(main.IsAccessRequested);
        settings.NotificationsTimeout = 9;
        await Scan(auth, 5);
        await DesktopApp.WaitFor(() => settings.NotificationsTimeout == 9);
        Assert.Equal(9, app.Get<ISettingsProvider>().NotificationsTimeout);
        // Its Back cancels the edit: the next scan is an attendance again.
        settings.NotificationsTimeout = 7;
        await DesktopApp.WaitFor(() => main.IsAccessRequested);
        main.CancelAccessRequestCommand.Execute(null);
        // Both the window's prompt flag and the auth service's request are cleared.
        Assert.Equal((false, false), (main.IsAccessRequested, auth.IsAccessReqested));
    }

    [Fact]
    public async Task ControllersAreCreatedListedStartedStoppedEditedAndDeleted()
    {
        var (app, main) = LoggedIn();
        await using var _ = app;
        var list = Assert.IsType<ControllersModel>(main.Screens[2]);
        main.ShowControllerItemCreationCommand.Execute(null);
        var choice = Assert.IsType<ControllerItemCreationModel>(main.CurrentView);
        // Pincode is not offered among the models that can be created.
        Assert.DoesNotContain(ControllerModelEnum.Pincode, choice.ControllerModels);
        (choice.ControllerModel, choice.ControllerTitle) = (ControllerModelEnum.IronLogic, "Gate");
        main.ShowControllerCreationCommand.Execute(choice);
        var creation = Assert.IsType<IronlogicControllerCreationViewModel>(main.CurrentView);
        (creation.ControllerAddress, creation.Password) = ("127.0.0.5", "pass");
        creation.SaveCommand.Execute(null);
        await DesktopApp.WaitFor(() => creation.IsSuccessful == true);

        var item = new ControllerItemModel(Assert.Single(list.Controllers));
        // A new controller starts inactive.
        Assert.Equal(("Gate", false), (item.Controller.Title, item.IsActive));
        // StartCommand leaves this controller inactive, while ControllerService.Activate makes it
        // active.
        await ((AsyncRelayCommand<object>)item.StartCommand).ExecuteAsync(null!);
        Assert.False(item.IsActive);
        await app.Get<ControllerService>().Activate(item.Controller);
        Assert.True(item.IsActive);
        await ((AsyncRelayCommand<object>)item.SynchronizeCommand).ExecuteAsync(null!);
        await ((AsyncRelayCommand<object>)item.StopCommand).ExecuteAsync(null!);
        Assert.False(item.IsActive);

        main.EditControllerCommand.Execute(item.Controller);
        var edit = Assert.IsType<IronlogicControllerEditViewModel>(main.CurrentView);
        // The edit view reads the address back from the saved controller, and the changed title
        // reaches the list.
        Assert.Equal("127.0.0.5", edit.ControllerAddress);
        edit.ControllerTitle = "Back gate";
        edit.SaveCommand.Execute(null);
        await DesktopApp.WaitFor(() => edit.IsSuccessful == true);
        Assert.Equal("Back gate", Assert.Single(list.Controllers).Title);

        await ((AsyncRelayCommand<object>)item.DeleteCommand).ExecuteAsync(null!);
        // Deleting removes the controller from the list screen.
        Assert.Empty(list.Controllers);
    }

    [Fact]
    public async Task HikvisionTerminalIsCreatedAndEditedOnItsScreens()
    {
        var (app, main) = LoggedIn();
        await using var _ = app;
        // Two free ports: one for the terminal's web interface and one for its events.
        int port = TerminalServerTests.FreePort(), eventPort = TerminalServerTests.FreePort();
        await using var terminal = HikvisionTerminal.Start(port, eventPort, "admin", "12345");
        main.ShowControllerCreationCommand.Execute(new ControllerItemCreationModel { ControllerModel = ControllerModelEnum.HikVision, ControllerTitle = "Door" });
        var creation = Assert.IsType<HikvisionControllerCreationModel>(main.CurrentView);
        (creation.ControllerAddress, creation.WebPort, creation.Password) = ("127.0.0.1", port, "wrong");
        await creation.CreateController();
        Assert.False(creation.IsSuccessful);
        creation.Password = "12345";
        await creation.CreateController();
        Assert.True(creation.IsSuccessful);

        main.EditControllerCommand.Execute(Assert.Single(app.Get<IControllerRepository>().GetAllControllers()));
        var edit = Assert.IsType<HikvisionControllerEditViewModel>(main.CurrentView);
        Assert.Equal(("Door", port), (edit.ControllerTitle, edit.WebPort));
        // In Independent mode every button's action is OpenDoor.
        edit.SelectedWorkingMode = WorkingMode.Independent;
        Assert.All(edit.Buttons, b => Assert.Equal(ControllerEventActionType.OpenDoor, b.ActionType));
        edit.ControllerTitle = "Entrance";
        edit.SaveCommand.Execute(null);
        await DesktopApp.WaitFor(() => edit.IsSuccessful == true);
        // The edited title also reaches the server.
        Assert.Equal("Entrance", Assert.Single(await app.Get<IClient>().GetControllersAsync()).Title);
    }

    [Fact]
    public async Task ZKSensorIsCreatedOnItsScreenRegistersAFingerInThreeScansAndIsEdited()
    {
        var sensor = Directory.CreateTempSubdirectory("SN-ZK").FullName;
        // The scan folder setting points the ZK sensor at this temporary folder, where image files
        // are read as scans.
        Environment.SetEnvironmentVariable(ZKFPEngX.ScanFolderSetting, sensor);
        try
        {
            var (app, main) = LoggedIn();
            await using var _ = app;
            var employee = app.SeedEmployee(5, new Role { Id = 2, Name = "Cook", AccessRights = [] });
            main.ShowControllerCreationCommand.Execute(new ControllerItemCreationModel { ControllerModel = ControllerModelEnum.ZK, ControllerTitle = "Sensor" });
            var creation = Assert.IsType<ZKControllerCreationViewModel>(main.CurrentView);
            creation.Threshold = 30;
            // A threshold of 30 is kept as 50.
            Assert.Equal(50, creation.Threshold);
            creation.SaveCommand.Execute(null);
            await DesktopApp.WaitFor(() => creation.IsSuccessful == true);
            var controller = Assert.Single(app.Get<IControllerRepository>().GetAllControllers());
            await app.Get<ControllerService>().Activate(controller);
            await app.Get<IControllerService>().SynchronizeControllerAsync(controller);

            main.ShowFingerprintRegistrationCommand.Execute(employee);
            var registration = Assert.IsType<FingerprintRegistrationModel>(main.CurrentView);
            Assert.True(registration.TryInitialize());
            // Not awaited here: the task stays pending until the three scans arrive.
            var registered = registration.RegisterTemplate(3, FingerprintRegistrationService.ActionMode.Register);
            // Scans written before registration mode is on would not be part of this registration.
            await DesktopApp.WaitFor(() => app.Get<IZKControllerService>().IsRegistrationModeEnabled);
            using (var image = new Image<L8>(64, 64))
            {
                for (var x = 0; x < 64; x++)
                    for (var y = 0; y < 64; y++)
                        image[x, y] = new L8((byte)(x * 4 ^ y * 3));
                for (var scan = 1; scan <= 3; scan++)
                    image.SaveAsPng(Path.Combine(sensor, $"{scan}.png"));
            }
            Assert.True(await registered);
            // Finger 3 is stored locally and on the server, and registration mode ends.
            Assert.Equal(3, Assert.Single(registration.Fingerprints).Number);
            Assert.Equal(3, Assert.Single(await app.Get<IClient>().GetFingerprintsAsync()).Number);
            Assert.False(app.Get<IZKControllerService>().IsRegistrationModeEnabled);

            main.EditControllerCommand.Execute(controller);
            var edit = Assert.IsType<ZKControllerEditViewModel>(main.CurrentView);
            (edit.ControllerTitle, edit.Threshold) = ("Hall sensor", 80);
            edit.SaveCommand.Execute(null);
            await DesktopApp.WaitFor(() => edit.IsSuccessful == true);
            // The edited threshold is sent inside the controller's ConnectionProperties JSON.
            Assert.Contains("\"Threshold\":80", Assert.Single(await app.Get<IClient>().GetControllersAsync()).ConnectionProperties);
        }
        finally
        {
            // Cleared so that no later test reads this scan folder.
            Environment.SetEnvironmentVariable(ZKFPEngX.ScanFolderSetting, null);
        }
    }

    /// <summary>An employee whose role may write the settings and the controllers (5), and one who may not (6).</summary>
    private static void SeedAdmin(DesktopApp app)
    {
        // The two modes named after the rights to edit controllers and organisation settings.
        app.Get<IAccessRightRepository>().Save(new AccessRight { Id = 1, Mode = "BIO_POS_CONTROLLER_EDIT", Description = "" });
        app.Get<IAccessRightRepository>().Save(new AccessRight { Id = 2, Mode = "BIO_POS_ORG_SETTINGS_EDIT", Description = "" });
        // The role lists the rights only by Id 1 and 2; the modes are the ones saved above.
        app.SeedEmployee(5, new Role { Id = 2, Name = "Admin", AccessRights = [new() { Id = 1, Mode = "", Description = "" }, new() { Id = 2, Mode = "", Description = "" }] });
        app.SeedEmployee(6, new Role { Id = 3, Name = "Cook", AccessRights = [] });
    }

    /// <summary>The employee's scan that answers the authorisation the app waits for.</summary>
    private static async Task Scan(IInternalAuthService auth, int employee)
    {
        // Waiting for the request matters: a scan that arrives before it would be handled as an
        // attendance.
        await DesktopApp.WaitFor(() => auth.IsAccessReqested);
        auth.ProcessControllerEvent(new ControllerEvent { EmployeeExternalId = employee, EventTime = DateTimeOffset.Now });
    }
}
