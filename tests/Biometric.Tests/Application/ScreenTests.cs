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
using Microsoft.AspNetCore.Builder;

namespace Biometric.Tests.Application;

/// <summary>
/// The desktop app's screens as the main window's view model, from the composition root, opens them.
/// The screen models share the app's static service locator, so these tests run one after another.
/// </summary>
public class ScreenTests
{
    /// <summary>An app that is logged in and has its terminal group: the window opens on the main screens.</summary>
    private static async Task<(DesktopApp, MainWindowViewModel)> LoggedIn(Dictionary<string, object[]>? serverData = null)
    {
        var app = new DesktopApp(serverData);
        app.Seed(SettingName.Login, "admin");
        app.Seed(SettingName.Password, "secret");
        app.Seed(SettingName.IsSuccessfulInitialLogin, "True");
        app.Seed(SettingName.CurrentTerminalGroupId, "3");
        app.Seed(SettingName.CurrentTerminalId, "1");
        return (app, app.Get<MainWindowViewModel>());
    }

    [Fact]
    public async Task LoginRefusesThenDownloadsTheDataAndTheChosenGroupOpensTheMainScreens()
    {
        await using var app = new DesktopApp(new()
        {
            ["organization"] = [new { id = 1, name = "Cafe", network_name = "Net" }],
            ["terminal_group/group"] = [new { id = 3, uuid = Guid.NewGuid(), name = "Hall", active = true }, new { id = 4, uuid = Guid.NewGuid(), name = "Bar", active = true }],
        });
        await app.Host.StartAsync();
        var settings = app.Get<ISettingsProvider>();
        var main = app.Get<MainWindowViewModel>();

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

        await DesktopApp.WaitFor(() => main.CurrentView is TerminalGroupSelectionViewModel { TerminalGroups: not null });
        var selection = (TerminalGroupSelectionViewModel)main.CurrentView!;
        Assert.Equal(("Cafe", "Net", 2), (selection.OrganizationName, selection.NetworkName, selection.TerminalGroups.Count));
        await selection.ConfirmCommand.ExecuteAsync(selection.TerminalGroups.Single(g => g.Name == "Bar"));

        Assert.Equal((ApplicationState.TerminalGroupSelected, null, 4), (main.State, main.CurrentView, settings.CurrnetTerminalGroupId));
        var terminals = await app.Get<IClient>().GetTerminalsAsync().ToListAsync();
        Assert.Equal(4, terminals.Single(t => t.Id == settings.CurrnetTerminalId).Group);
        Assert.IsType<AttendancesModel>(main.Screens[0]);
        main.ShowIconViewCommand.Execute(null);
        Assert.Equal((ApplicationState.Icon, 0), (main.State, main.Screens.Count));
    }

    [Fact]
    public async Task AttendancesAreListedByTheFilterAndACloseTimeIsEdited()
    {
        var (app, main) = await LoggedIn();
        await using var _ = app;
        var employee = app.SeedEmployee(5, new Role { Id = 2, Name = "Cook", AccessRights = [] });
        var attendances = app.Get<IAttendanceRepository>();
        var open = attendances.SaveAttendance(new Attendance { Employee = employee, OpenTime = DateTimeOffset.Now.AddHours(-1) });
        var closed = attendances.SaveAttendance(new Attendance { Employee = employee, OpenTime = DateTimeOffset.Now.AddHours(-3), CloseTime = DateTimeOffset.Now.AddHours(-2) });
        var screen = Assert.IsType<AttendancesModel>(main.Screens[0]);

        Assert.Equal(2, screen.Attendances.Count());
        screen.Filter = AttendncesFilterType.Opened;
        Assert.Equal(open, Assert.Single(screen.Attendances).InternalId);
        screen.Filter = AttendncesFilterType.Closed;
        Assert.Equal(closed, Assert.Single(screen.Attendances).InternalId);
    }

    [Fact]
    public async Task EmployeesAreListedWithTheirCardAndFaceRegistration()
    {
        var (app, main) = await LoggedIn();
        await using var _ = app;
        var employee = app.SeedEmployee(5, new Role { Id = 2, Name = "Cook", AccessRights = [] });
        await app.Get<IEmployeeRepository>().SaveFingerprintByEmployee(new Fingerprint { Id = 1, Number = 3, FingerprintData = "T", EmployeeExternalId = 5 });

        var row = new EmployeeItemModel(Assert.Single(Assert.IsType<EmployeesModel>(main.Screens[1]).Employees));
        Assert.Equal(("Ann", "Cook", true, false), (row.Employee.Name, row.BaseRoleName, row.HasFingerprint, row.HasFace));
        main.ShowEmployeeCardCommand.Execute(row.Employee);
        var card = Assert.IsType<EmployeeCardModel>(main.CurrentView);
        Assert.Equal(("Ann", "C5", "Cook"), (card.Name, card.Card, card.BaseRole));
        main.ShowFaceRegistrationCommand.Execute(row.Employee);
        Assert.Equal(employee.InternalId, Assert.IsType<FaceRegistrationModel>(main.CurrentView).Employee.InternalId);
        main.BackCommand.Execute(null);
        Assert.Null(main.CurrentView);
    }

    [Fact]
    public async Task NotificationsAreListed()
    {
        var (app, main) = await LoggedIn();
        await using var _ = app;
        app.Get<INotificationRepository>().Save(new Notification { EventType = NotificationEventType.AttendanceOpened, DateTime = DateTime.Now, AdditionalMessage = "hello" });

        Assert.Equal("hello", Assert.Single(Assert.IsType<NotificationsModel>(main.Screens[2]).Notifications).AdditionalMessage);
    }

    [Fact]
    public async Task InformationListsLicencesSynchronisesAndChecksTheUpdateRules()
    {
        var (app, main) = await LoggedIn(new() { ["employee"] = [new { id = 5, name = "Ann", card_number = "100", role = Array.Empty<int>() }] });
        await using var _ = app;
        app.Get<ILicenseRepository>().Save(new License { Id = 1, LicenseCode = LicenseModuleId.GetIDDevice, Total = 2 });
        var rules = "{\"latest\":\"1.0.0.0\",\"versions\":{}}";
        var repository = WebApplication.Create();
        repository.Urls.Add($"http://127.0.0.1:{app.UpdatePort}");
        repository.MapGet("rules.json", () => rules);
        await repository.StartAsync();
        await using var __ = repository;
        var information = Assert.IsType<InformationModel>(main.Screens[3]);

        Assert.Equal((LicenseModuleId.GetIDDevice, 2), (Assert.Single(information.Licenses).LicenseCode, information.Licenses.Single().Total));
        Assert.Equal(DateTime.MinValue, information.LastSynchronizationDateTime);
        await ((Biometric.UI.Common.AsyncRelayCommand<object>)information.SynchronizeCommand).ExecuteAsync(null!);
        Assert.NotEqual(DateTime.MinValue, information.LastSynchronizationDateTime);
        Assert.Equal("Ann", app.Get<IEmployeeRepository>().GetEmployeeByExternalId(5).Name);

        await information.CheckForUpdates();
        Assert.False(information.IsUpdateAvaible);
        rules = "{\"latest\":\"1.0.1.0\",\"versions\":{\"1.0.0.0\":\"required\"}}";
        await information.CheckForUpdates();
        Assert.True(information.IsUpdateAvaible);
    }
}
