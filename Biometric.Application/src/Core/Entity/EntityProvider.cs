/*
 * Keeps an in-memory copy of every entity table and serves all reads from it, while writes go to
 * both the database context and that copy. The constructor loads the lists once, including related
 * navigation data; after that, Get calls never re-read the database. Add-or-update calls go
 * through one generic helper. It holds a one-slot semaphore, looks for a matching row, inserts or
 * patches it, saves, and then invokes EntityChanged. Removals change the context and the cache
 * directly and save synchronously.
 */
using Biometric.Application.Core.Entity.Models;
using System.Linq;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;
using System;
using System.Linq.Expressions;
using System.Threading;

namespace Biometric.Application.Core.Entity
{
    public sealed class EntityProvider : IEntityProvider
    {
        private readonly ApplicationContext _context;
        private readonly EntityCache _cache;
        /// <summary>
        /// Capacity is one, so only one AddOrUpdateEntity call at a time can run its lookup, change
        /// and SaveChangesAsync against the shared context.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new(1, 1);
        /// <summary>
        /// This is a single callback property, not an event: assigning it replaces any earlier
        /// handler. It is invoked after saves with Created, Changed or Deleted.
        /// </summary>
        public Action<IEntity, EntityChangedEventType>? EntityChanged { get; set; }

        public EntityProvider(ApplicationContext context, EntityCache cache)
        {
            _context = context;
            _cache = cache;
            // Runs synchronously in the constructor, so construction blocks until every table has
            // been read.
            FillCacheFromContext();
        }

        private void FillCacheFromContext()
        {
            _cache.Settings = _context.Settings.ToList();
            // Each Include loads the named navigation so cached objects carry their related
            // entities; for example, each cached Role has its Employees and AccessRights filled.
            _cache.Employees = _context.Employees.Include(i => i.Roles).ToList();
            _cache.Fingerprints = _context.Fingerprints.ToList();
            _cache.Faces = _context.Faces.ToList();
            _cache.Roles = _context.Roles.Include(i => i.Employees).Include(i => i.AccessRights).ToList();
            _cache.Controllers = _context.Controllers.Include(i => i.License).ToList();
            _cache.Attendances = _context.Attendances.Include(i => i.Employee).Include(i => i.Role).ToList();
            _cache.Licenses = _context.Licenses.Include(i => i.Controllers).ToList();
            _cache.Notifications = _context.Notifications.ToList();
            _cache.AccessRights = _context.AccessRights.Include(i => i.Roles).ToList();
        }

        /// <summary>
        /// Shared insert-or-update path: entity is the incoming value, predicate picks the existing
        /// row, and cache is the in-memory list that mirrors dbSet.
        /// </summary>
        private async Task AddOrUpdateEntity<T>(
            T entity,
            DbSet<T> dbSet,
            List<T> cache,
            Func<T, bool> predicate) where T : class, IEntity
        {
            await _semaphore.WaitAsync();
            EntityChangedEventType eventType;
            try
            {
                // predicate is a Func, not an Expression, so this resolves to LINQ to Objects: the
                // DbSet is enumerated and rows are tested in memory until the first match.
                var entityInDatabase = dbSet.FirstOrDefault(predicate);
                if (entityInDatabase == null)
                {
                    // A new row is added to both the context and the cache list, and the cache
                    // receives the caller's own instance.
                    dbSet.Add(entity);
                    cache.Add(entity);
                    eventType = EntityChangedEventType.Created;
                }
                else
                {
                    // For an existing row, values are copied onto the row found in the set, and
                    // the cache list is not touched here. What gets copied depends on the type;
                    // for example, AccessRight copies only Mode and Description.
                    entityInDatabase.ApplyChanges(entity);
                    dbSet.Update(entityInDatabase);
                    eventType = EntityChangedEventType.Changed;
                }

                // If saving throws, the finally block still releases the semaphore, the exception
                // propagates, and EntityChanged is not invoked.
                await _context.SaveChangesAsync();
            }
            finally
            {
                _semaphore.Release();
            }

            // Runs after the semaphore is released, so a handler can call AddOrUpdate again
            // without blocking on this call. The handler receives the caller's entity, not the row
            // found in the set.
            EntityChanged?.Invoke(entity, eventType);
        }

        private async Task AddOrUpdateEntities<T>(
           IEnumerable<T> entities,
           DbSet<T> dbSet,
           List<T> cache,
           Func<T, T, bool> predicate) where T : class, IEntity
        {
            // Entities are processed one after another, each with its own lock, save and callback;
            // three attendances give three SaveChangesAsync calls and three EntityChanged
            // invocations.
            foreach (T entity in entities)
            {
                // Binds the current entity into the two-argument predicate to produce the
                // one-argument matcher that AddOrUpdateEntity expects.
                await AddOrUpdateEntity(entity, dbSet, cache, e => predicate(e, entity));
            }
        }

        /// <summary>
        /// Being async void, this returns before the save finishes, so callers cannot await it, and
        /// an exception from the save is not handed back to them through a Task.
        /// </summary>
        public async void AddOrUpdate(Attendance entity)
        {
            await AddOrUpdateEntity(entity, _context.Attendances, _cache.Attendances, e => e.Id == entity.Id);
        }

        public async void AddOrUpdateRange(IEnumerable<Attendance> entities)
        {
            await AddOrUpdateEntities(entities, _context.Attendances, _cache.Attendances, (e, entity) => e.Id == entity.Id);
        }

        public Attendance? GetAttendance(int id)
        {
            // Reads only the cache, which holds what was loaded at construction plus this
            // provider's own writes.
            return _cache.Attendances.FirstOrDefault(e => e.Id == id);
        }

        /// <summary>
        /// Returns the live cache list, not a copy, so later adds and removals show through it.
        /// </summary>
        public IEnumerable<Attendance> GetAttendances() { return _cache.Attendances; }

        public async void AddOrUpdate(Setting entity)
        {
            // Settings are matched by Name rather than Id, so saving a setting whose Name already
            // exists updates that row instead of inserting.
            await AddOrUpdateEntity(entity, _context.Settings, _cache.Settings, e => e.Name == entity.Name);
        }

        public async void AddOrUpdateRange(IEnumerable<Setting> entities)
        {
            await AddOrUpdateEntities(entities, _context.Settings, _cache.Settings, (e, entity) => e.Name == entity.Name);
        }

        public Setting? GetSetting(SettingName settingName)
        {
            // Compares against the enum member's name as text, so a SettingName member X matches a
            // Setting whose Name is "X".
            return _cache.Settings.FirstOrDefault(e => e.Name == settingName.ToString());
        }

        public IEnumerable<Setting> GetSettings() { return _cache.Settings; }

        public async void AddOrUpdate(Employee entity)
        {
            await AddOrUpdateEntity(entity, _context.Employees, _cache.Employees, e => e.Id == entity.Id);
        }

        public async void AddOrUpdateRange(IEnumerable<Employee> entities)
        {
            await AddOrUpdateEntities(entities, _context.Employees, _cache.Employees, (e, entity) => e.Id == entity.Id);
        }

        public Employee? GetEmployee(int id)
        {
            return _cache.Employees.FirstOrDefault(e => e.Id == id);
        }

        public IEnumerable<Employee> GetEmployees() { return _cache.Employees; }

        public void Remove(Employee entity)
        {
            // Removal does not take the semaphore and saves with the synchronous SaveChanges.
            _context.Employees.Remove(entity);
            // List.Remove drops the first element equal to entity; if none matches, the cache is
            // left unchanged and no error is raised.
            _cache.Employees.Remove(entity);
            _context.SaveChanges();
            EntityChanged?.Invoke(entity, EntityChangedEventType.Deleted);
        }

        /// <summary>
        /// Callers may pass their own matcher to find an existing row by something other than Id;
        /// without one, Id equality is used.
        /// </summary>
        public async void AddOrUpdate(Fingerprint entity, Func<Fingerprint, bool>? predicate = null)
        {
            if (predicate is null)
            {
                predicate = e => e.Id == entity.Id;
            }
            await AddOrUpdateEntity(entity, _context.Fingerprints, _cache.Fingerprints, predicate);
        }

        public async void AddOrUpdateRange(IEnumerable<Fingerprint> entities)
        {
            await AddOrUpdateEntities(entities, _context.Fingerprints, _cache.Fingerprints, (e, entity) => e.Id == entity.Id);
        }

        public Fingerprint? GetFingerprint(int id)
        {
            return _cache.Fingerprints.FirstOrDefault(e => e.Id == id);
        }

        public IEnumerable<Fingerprint> GetFingerprints() { return _cache.Fingerprints; }

        public void Remove(Fingerprint entity)
        {
            _context.Fingerprints.Remove(entity);
            _cache.Fingerprints.Remove(entity);
            _context.SaveChanges();
            EntityChanged?.Invoke(entity, EntityChangedEventType.Deleted);
        }

        /// <summary>
        /// Adds or updates an entity.
        /// </summary>
        /// <param name="entity">The entity to add or update.</param>
        /// <param name="predicate">For id constraints purposes define predicate(how to find an object in the database that is similar) in case you have assigned a model id.</param>
        public async void AddOrUpdate(Face entity, Func<Face, bool>? predicate = null)
        {
            if (predicate is null)
            {
                predicate = e => e.Id == entity.Id;
            }
            await AddOrUpdateEntity(entity, _context.Faces, _cache.Faces, predicate);
        }

        public async void AddOrUpdateRange(IEnumerable<Face> entities)
        {
            await AddOrUpdateEntities(entities, _context.Faces, _cache.Faces, (e, entity) => e.Id == entity.Id);
        }

        public Face? GetFace(int id)
        {
            return _cache.Faces.FirstOrDefault(e => e.Id == id);
        }
        public IEnumerable<Face> GetFaces() { return _cache.Faces; }

        public async void AddOrUpdate(Role entity)
        {
            await AddOrUpdateEntity(entity, _context.Roles, _cache.Roles, e => e.Id == entity.Id);
        }

        public async void AddOrUpdateRange(IEnumerable<Role> entities)
        {
            await AddOrUpdateEntities(entities, _context.Roles, _cache.Roles, (e, entity) => e.Id == entity.Id);
        }

        public Role? GetRole(int id)
        {
            return _cache.Roles.FirstOrDefault(e => e.Id == id);
        }

        public IEnumerable<Role> GetRoles() { return _cache.Roles; }

        public async void AddOrUpdate(License entity)
        {
            await AddOrUpdateEntity(entity, _context.Licenses, _cache.Licenses, e => e.Id == entity.Id);
        }

        public async void AddOrUpdateRange(IEnumerable<License> entities)
        {
            await AddOrUpdateEntities(entities, _context.Licenses, _cache.Licenses, (e, entity) => e.Id == entity.Id);
        }

        public License? GetLicense(int id)
        {
            return _cache.Licenses.FirstOrDefault(e => e.Id == id);
        }

        public IEnumerable<License> GetLicenses() { return _cache.Licenses; }

        /// <summary>
        /// Each id is deleted and saved separately, so an exception partway through stops the loop
        /// with the earlier deletions already saved.
        /// </summary>
        public void DeleteLicenses(IEnumerable<int> entities)
        {
            foreach (int entityId in entities)
            {
                DeleteLicense(entityId);
            }
        }

        public void DeleteLicense(int entityId)
        {
            // The cache entry is removed before the database lookup. First throws
            // InvalidOperationException when no row has the id, and by then the cached entry is
            // already gone.
            _cache.Licenses.RemoveAll((License l) => l.Id.Equals(entityId));
            License entity = _context.Licenses.First((License l) => l.Id.Equals(entityId));
            _context.Licenses.Remove(entity);
            // No EntityChanged callback is raised for license deletions, unlike the Remove
            // methods.
            _context.SaveChanges();
        }

        public async void AddOrUpdate(Notification entity)
        {
            await AddOrUpdateEntity(entity, _context.Notifications, _cache.Notifications, e => e.Id == entity.Id);
        }

        public async void AddOrUpdateRange(IEnumerable<Notification> entities)
        {
            await AddOrUpdateEntities(entities, _context.Notifications, _cache.Notifications, (e, entity) => e.Id == entity.Id);
        }

        public Notification? GetNotification(int id)
        {
            return _cache.Notifications.FirstOrDefault(n => n.Id == id);
        }

        public IEnumerable<Notification> GetNotifications() { return _cache.Notifications; }

        public async void AddOrUpdate(Controller entity)
        {
            await AddOrUpdateEntity(entity, _context.Controllers, _cache.Controllers, e => e.Id == entity.Id);
        }

        public async void AddOrUpdateRange(IEnumerable<Controller> entities)
        {
            await AddOrUpdateEntities(entities, _context.Controllers, _cache.Controllers, (e, entity) => e.Id == entity.Id);
        }

        public void Remove(Controller entity)
        {
            _context.Controllers.Remove(entity);
            _cache.Controllers.Remove(entity);
            _context.SaveChanges();
            EntityChanged?.Invoke(entity, EntityChangedEventType.Deleted);
        }

        public Controller? GetController(int id)
        {
            return _cache.Controllers.FirstOrDefault(e => e.Id == id);
        }

        public IEnumerable<Controller> GetControllers() { return _cache.Controllers; }

        public async void AddOrUpdate(AccessRight entity)
        {
            await AddOrUpdateEntity(entity, _context.AccessRights, _cache.AccessRights, e => e.Id == entity.Id);
        }

        public async void AddOrUpdateRange(IEnumerable<AccessRight> entities)
        {
            await AddOrUpdateEntities(entities, _context.AccessRights, _cache.AccessRights, (e, entity) => e.Id == entity.Id);
        }

        public AccessRight? GetAccessRight(int id)
        {
            return _cache.AccessRights.FirstOrDefault(e => e.Id == id);
        }

        public IEnumerable<AccessRight> GetAccessRights() { return _cache.AccessRights; }
    }
}
