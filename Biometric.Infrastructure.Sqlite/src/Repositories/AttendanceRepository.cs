/*
 * Reads and writes attendance records; each method opens its own context from the factory and
 * disposes it on return. Reads eager-load Employee and Role without change tracking, so the
 * returned objects are detached snapshots, and most reads skip soft-deleted rows. Writes re-fetch
 * the employee and role from the same context before saving, so existing rows are referenced
 * rather than inserted again. Depending on the method, records are addressed by InternalId, Id or
 * MobileId, and employees by InternalId or ExternalId.
 */
using Biometric.Core.Exceptions;
using Biometric.Core.Interfaces.Repositories;
using Biometric.Core.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;

namespace Biometric.Infrastructure.Sqlite.Repositories
{
    public class AttendanceRepository : IAttendanceRepository
    {
        private readonly IDbContextFactory<ApplicationContext> _contextFactory;

        public AttendanceRepository(IDbContextFactory<ApplicationContext> contextFactory)
        {
            _contextFactory = contextFactory;
        }

        public Attendance GetAttendanceByInternalId(int attendanceInternalId)
        {
            using var context = _contextFactory.CreateDbContext();
            var attendance = context
                .Attendances
                .Include(a => a.Employee)
                .Include(a => a.Role)
                .AsNoTracking()
                .FirstOrDefault(a => a.InternalId == attendanceInternalId && !a.IsDeleted);
            // A soft-deleted attendance and a missing one both raise NotFoundException with the
            // requested internal id.
            return attendance ?? throw new NotFoundException("Attendance", attendanceInternalId);
        }

        /// <inheritdoc/>
        public IReadOnlyList<Attendance> GetAttendancesByEmployeeId(int id)
        {
            using var context = _contextFactory.CreateDbContext();
            var attendances = context
                .Attendances
                .Where(a => a.Employee.ExternalId == id && !a.IsDeleted)
                .Include(a => a.Employee)
                .Include(a => a.Role)
                .AsNoTracking()
                .ToList().AsReadOnly();
            return attendances;
        }

        /// <inheritdoc/>
        public IReadOnlyList<Attendance> GetAllAttendances()
        {
            using var context = _contextFactory.CreateDbContext();
            var attendances = context
                .Attendances
                .Where(a => !a.IsDeleted)
                .Include(a => a.Employee)
                .Include(a => a.Role)
                .AsNoTracking()
                .ToList().AsReadOnly();
            return attendances;
        }

        public Attendance GetLastNotClosedAttendanceByEmployeeId(int id)
        {
            using var context = _contextFactory.CreateDbContext();
            var attendance = context
                .Attendances
                .Include(a => a.Employee)
                .Include(a => a.Role)
                .AsNoTracking()
                .OrderBy(a => a.InternalId)
                .LastOrDefault(a => a.Employee.ExternalId == id && !a.IsDeleted && a.CloseTime == null);
            return attendance ?? throw new NotFoundException("Attendance", id);
        }

        public Attendance? GetNearestAttendanceByEmployeeId(int id, DateTimeOffset dateTime)
        {
            using var context = _contextFactory.CreateDbContext();

            // Loads every non-deleted attendance of the employee into memory in InternalId order;
            // the time filter below runs on that list.
            var a = context
                    .Attendances
                    .Include(a => a.Employee)
                    .Include(a => a.Role)
                    .AsNoTracking()
                    .OrderBy(a => a.InternalId)
                    .Where(a => a.Employee.ExternalId == id && !a.IsDeleted).ToList();

            // Picks the highest InternalId whose OpenTime is strictly before dateTime. With rows
            // 1, 2 and 3 opened at 08:00, 12:00 and 16:00 and dateTime 13:00, row 2 is returned;
            // with dateTime 08:00 nothing matches and null is returned.
            var attendance = a.LastOrDefault(a => a.OpenTime < dateTime);

            return attendance;
        }

        public int SaveAttendance(Attendance attendance)
        {
            using var context = _contextFactory.CreateDbContext();
            // The employee is looked up by InternalId and the role, when given, by Id; if either
            // is missing, NotFoundException is raised before anything is written.
            var employee = context.Employees.Find(attendance.Employee.InternalId);
            if (employee == null) throw new NotFoundException("Employee", attendance.Employee.InternalId);
            if (attendance.Role is not null)
            {
                var role = context.Roles.Find(attendance.Role.Id);
                if (role == null) throw new NotFoundException("Role", attendance.Role.Id);
                attendance.Role = role;
            }

            attendance.Employee = employee;
            // Attach tracks the attendance together with the employee and role this context
            // already tracks, so only the attendance itself is new to the context.
            context.Attendances.Attach(attendance);
            context.SaveChanges();
            // InternalId is read after SaveChanges, so it carries any key value the store
            // generated.
            return attendance.InternalId;
        }

        public async Task SaveAttendanceByEmployeeExternalId(Attendance attendance)
        {
            using var context = _contextFactory.CreateDbContext();

            var employee = context.Employees.FirstOrDefault(e => e.ExternalId == attendance.Employee.ExternalId);
            if (employee == null) throw new NotFoundException("Employee", attendance.Employee.ExternalId);

            // Existing rows are matched on Id, not InternalId. Here an unknown role resolves to
            // null instead of failing.
            var existingAttendance = context.Attendances.FirstOrDefault(a => a.Id == attendance.Id);
            Role? role = null;
            if (attendance.Role is not null) role = context.Roles.FirstOrDefault(r => r.Id == attendance.Role.Id);

            if (existingAttendance is not null)
            {
                // A stored attendance that is not yet pushed to ACS is left untouched, and the
                // method returns without saving.
                if (!existingAttendance.IsPushedToAcs)
                    return;
                existingAttendance.Id = attendance.Id;
                existingAttendance.OpenTime = attendance.OpenTime;
                existingAttendance.CloseTime = attendance.CloseTime;
                existingAttendance.Employee = employee;
                existingAttendance.Role = role;
                existingAttendance.IsDeleted = attendance.IsDeleted;
                existingAttendance.IsPushedToAcs = attendance.IsPushedToAcs;
                existingAttendance.Pmid = attendance.Pmid;
                // An incoming Unknown close reason never clears a reason already recorded; any
                // non-Unknown reason overwrites.
                if (existingAttendance.CloseReason == Core.Enums.AttendanceCloseReason.Unknown ||
                    attendance.CloseReason != Core.Enums.AttendanceCloseReason.Unknown)
                    existingAttendance.CloseReason = attendance.CloseReason;
            }
            else
            {
                // New attendances are linked to the tracked employee and role, so Add does not
                // insert copies of them.
                attendance.Employee = employee;
                attendance.Role = role;
                context.Attendances.Add(attendance);
            }

            await context.SaveChangesAsync();
        }

        public void UpdateAttendance(Attendance attendance)
        {
            using var context = _contextFactory.CreateDbContext();
            // The row is looked up by InternalId. Only the fields assigned below change; the
            // stored row keeps its Employee, Role, IsDeleted and Pmid.
            var att = context.Attendances.Find(attendance.InternalId);
            if (att == null) throw new NotFoundException("Attendance", attendance.Id);
            att.IsPushedToAcs = attendance.IsPushedToAcs;
            att.Id = attendance.Id;
            att.CreateTime = attendance.CreateTime;
            att.OpenTime = attendance.OpenTime;
            att.CloseTime = attendance.CloseTime;
            att.EditEmployee = attendance.EditEmployee;
            att.EditTime = attendance.EditTime;
            att.CloseReason = attendance.CloseReason;
            context.SaveChanges();
        }

        public Attendance? GetAttendanceByMobileId(Guid mobileId)
        {
            using var context = _contextFactory.CreateDbContext();
            var attendance = context
                .Attendances
                .Include(a => a.Employee)
                .Include(a => a.Role)
                .AsNoTracking()
                .FirstOrDefault(a => a.MobileId == mobileId);
            return attendance;
        }
    }
}
