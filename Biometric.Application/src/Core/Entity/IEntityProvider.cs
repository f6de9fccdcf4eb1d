/*
 * Storage interface for the application's entities, with one group of members for each entity
 * type: add-or-update for a single item or a range, lookup by id (or by SettingName for settings),
 * and a full listing. Only employees, fingerprints and controllers can be removed, while licenses
 * are deleted by id. Changes are reported through the EntityChanged callback.
 */
using Biometric.Application.Core.Entity.Models;

namespace Biometric.Application.Core.Entity
{
    public interface IEntityProvider
    {
        /// <summary>
        /// This is a delegate-typed property, not an event, so assigning with = replaces any
        /// handler already set, while += combines handlers.
        /// </summary>
        Action<IEntity, EntityChangedEventType> EntityChanged { get; set; }

        void AddOrUpdate(Setting entity);
        void AddOrUpdateRange(IEnumerable<Setting> entities);
        Setting GetSetting(SettingName settingName);
        IEnumerable<Setting> GetSettings();

        void AddOrUpdate(Employee entity);
        void AddOrUpdateRange(IEnumerable<Employee> entities);
        Employee GetEmployee(int id);
        IEnumerable<Employee> GetEmployees();
        void Remove(Employee entity);

        /// <summary>
        /// Only fingerprint and face upserts take an optional predicate, which defaults to null;
        /// how it picks the record to update is left to the implementation.
        /// </summary>
        void AddOrUpdate(Fingerprint entity, Func<Fingerprint, bool>? predicate = null);
        void AddOrUpdateRange(IEnumerable<Fingerprint> entities);
        Fingerprint GetFingerprint(int id);
        IEnumerable<Fingerprint> GetFingerprints();
        void Remove(Fingerprint entity);

        void AddOrUpdate(Face entity, Func<Face, bool>? predicate = null);
        void AddOrUpdateRange(IEnumerable<Face> entities);
        Face GetFace(int id);
        IEnumerable<Face> GetFaces();

        void AddOrUpdate(Role entity);
        void AddOrUpdateRange(IEnumerable<Role> entities);
        Role GetRole(int id);
        IEnumerable<Role> GetRoles();

        void AddOrUpdate(AccessRight entity);
        void AddOrUpdateRange(IEnumerable<AccessRight> entities);
        AccessRight GetAccessRight(int id);
        IEnumerable<AccessRight> GetAccessRights();

        void AddOrUpdate(Attendance entity);
        void AddOrUpdateRange(IEnumerable<Attendance> entities);
        Attendance GetAttendance(int id);
        IEnumerable<Attendance> GetAttendances();

        void AddOrUpdate(License entity);
        void AddOrUpdateRange(IEnumerable<License> entities);
        License GetLicense(int id);
        /// <summary>
        /// Licenses are deleted by id, one at a time or in bulk, unlike the entity-based Remove
        /// used for other types.
        /// </summary>
        void DeleteLicenses(IEnumerable<int> entities);
        void DeleteLicense(int entityId);
        IEnumerable<License> GetLicenses();

        void AddOrUpdate(Notification entity);
        void AddOrUpdateRange(IEnumerable<Notification> entities);
        Notification GetNotification(int id);
        IEnumerable<Notification> GetNotifications();

        void AddOrUpdate(Controller entity);
        void AddOrUpdateRange(IEnumerable<Controller> entities);
        Controller GetController(int id);
        IEnumerable<Controller> GetControllers();
        void Remove(Controller entity);
    }
}
