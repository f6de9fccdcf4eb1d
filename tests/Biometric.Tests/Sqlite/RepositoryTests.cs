/*
 * Exercises the SQLite repositories against a real temporary database: employees, attendances,
 * settings, terminal-group settings and controller events. xUnit builds a new instance per test
 * and disposes it afterwards, so each test gets its own SqliteStore and an empty file. The cases
 * check upserts keyed by external id or name, and that a role referenced only by Id comes back
 * with its stored fields. They also cover the exceptions thrown for missing or duplicate rows.
 */
using Biometric.Core.Enums;
using Biometric.Core.Exceptions;
using Biometric.Core.Interfaces.Repositories;
using Biometric.Core.Models;

namespace Biometric.Tests.Sqlite;

public class RepositoryTests : IDisposable
{
    private readonly SqliteStore _store = new();

    public void Dispose() => _store.Dispose();

    /// <summary>
    /// The role row is saved first, and the employee refers to it by Id alone. The employee is read
    /// back so callers get the stored InternalId and roles.
    /// </summary>
    private Employee SaveEmployee(int externalId, int roleId)
    {
        _store.Get<IRoleRepository>().Save(new Role { Id = roleId, Name = "Cook", MaxAttendanceDuration = 60, AccessRights = [] });
        var employees = _store.Get<IEmployeeRepository>();
        employees.Save(new Employee { ExternalId = externalId, Card = "C" + externalId, Name = "Ann", Roles = [new Role { Id = roleId }] });
        return employees.GetEmployeeByExternalId(externalId);
    }

    [Fact]
    public void EmployeeIsStoredWithRolesAndUpdatedByExternalId()
    {
        var employee = SaveEmployee(7, 3);
        Assert.Equal(("Ann", 3), (employee.Name, employee.Roles.Single().Id));

        var employees = _store.Get<IEmployeeRepository>();
        // Saving again with the same ExternalId updates the existing row, keeping InternalId, and
        // replaces its role list with the empty one.
        employees.Save(new Employee { ExternalId = 7, Card = "C7", Name = "Anna", Roles = [] });
        var updated = employees.GetEmployeeByExternalId(7);
        Assert.Equal((employee.InternalId, "Anna"), (updated.InternalId, updated.Name));
        Assert.Empty(updated.Roles);
    }

    [Fact]
    public void AttendanceOpensClosesAndKeepsItsCloseReason()
    {
        var employee = SaveEmployee(7, 3);
        var attendances = _store.Get<IAttendanceRepository>();
        var opened = DateTimeOffset.Now.AddHours(-2);
        // The role is passed by Id only. Reading the attendance back returns the role name "Cook"
        // saved by SaveEmployee.
        var id = attendances.SaveAttendance(new Attendance { Employee = employee, Role = new Role { Id = 3 }, OpenTime = opened });

        // The lookup uses the employee's ExternalId (7). A new attendance starts with CloseReason
        // Unknown.
        var open = attendances.GetLastNotClosedAttendanceByEmployeeId(7)!;
        Assert.Equal((id, AttendanceCloseReason.Unknown, "Cook"), (open.InternalId, open.CloseReason, open.Role!.Name));

        open.CloseTime = opened.AddHours(1);
        open.CloseReason = AttendanceCloseReason.ManualEdit;
        attendances.UpdateAttendance(open);
        // Once CloseTime is set, there is no open attendance left, and the lookup throws rather
        // than returning null.
        Assert.Throws<NotFoundException>(() => attendances.GetLastNotClosedAttendanceByEmployeeId(7));
        var closed = attendances.GetAttendanceByInternalId(id)!;
        Assert.Equal((opened.AddHours(1), AttendanceCloseReason.ManualEdit), (closed.CloseTime!.Value, closed.CloseReason));
    }

    [Fact]
    public void SettingIsUpsertedByName()
    {
        var settings = _store.Get<ISettingRepository>();
        settings.Save(new Setting { Name = nameof(SettingName.Login), Value = "admin" });
        // The second save with the same name overwrites the value instead of adding a row. Asking
        // for a name that was never saved throws NotFoundException.
        settings.Save(new Setting { Name = nameof(SettingName.Login), Value = "cashier" });

        Assert.Equal("cashier", settings.GetSettingByName(SettingName.Login).Value);
        Assert.Single(settings.GetAllSettings());
        Assert.Throws<NotFoundException>(() => settings.GetSettingByName(SettingName.Password));
    }

    [Fact]
    public async Task TerminalGroupSettingIsUpsertedByName()
    {
        var settings = _store.Get<ITerminalGroupSettingsRepository>();
        await settings.Save(new TerminalGroupSetting { Name = TerminalGroupSetting.SSID, Value = "cafe", ExternalId = 4 });
        // Same Name and ExternalId, so the row is updated in place, including IsSynchronized.
        await settings.Save(new TerminalGroupSetting { Name = TerminalGroupSetting.SSID, Value = "bar", ExternalId = 4, IsSynchronized = true });

        var setting = Assert.Single(await settings.GetAllSettings());
        Assert.Equal(("bar", true), (setting.Value, setting.IsSynchronized));
    }

    [Fact]
    public async Task ControllerEventsQueueInTimeOrderAndRejectARepeatedSerial()
    {
        var controllers = _store.Get<IControllerRepository>();
        // Events refer to the controller by ExternalId 5, while the queue queries below take the
        // InternalId returned here.
        var internalId = controllers.Save(new Controller { ExternalId = 5, Title = "Door", Settings = "{}", ControllerModel = ControllerModelEnum.HikVision });
        var events = _store.Get<IControllerEventRepository>();
        var now = DateTimeOffset.Now;
        await events.Save(new ControllerEvent { ControllerExternalId = 5, SerialNumber = 2, EventTime = now });
        // This event is saved second but is one minute earlier, so it must come first in the
        // queue.
        await events.Save(new ControllerEvent { ControllerExternalId = 5, SerialNumber = 1, EventTime = now.AddMinutes(-1) });

        // A new event reusing serial 1 for the same controller is rejected with
        // AlreadyExistsException.
        await Assert.ThrowsAsync<AlreadyExistsException>(() => events.Save(new ControllerEvent { ControllerExternalId = 5, SerialNumber = 1 }));
        var next = (await events.GetNextEventForControllerIfExist(internalId))!;
        Assert.Equal((1, ControllerEventStatus.Pending), (next.SerialNumber, next.Status));

        next.Status = ControllerEventStatus.Done;
        // Re-saving a loaded event updates its status without raising the duplicate error, leaving
        // only serial 2 pending.
        await events.Save(next);
        Assert.Equal(2, Assert.Single(await events.GetPendingEventsForController(internalId)).SerialNumber);
    }
}
