/*
 * Keeps cached data for employees, controllers, fingerprints, faces and roles, each in a
 * SerializablePool tied to its own JSON file in the plugin's data storage directory. The
 * constructor creates all five pools and points the matching DataCache lists at their List
 * properties. Each Set method replaces a pool's list and repoints the cache. Each Get method
 * returns the current list, and all of these run under one lock. Dispose releases the five pools.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BeOpen.Common.Cache;
using Biometric.ApiClient.Models;
using Resto.Front.Api;

namespace Biometric.Front.Cache
{
	public class DataCacheProvider : IDisposable
    {
        private SerializablePool<Employee> employeeCache;
        private SerializablePool<Controller> deviceCache;
        private SerializablePool<FingerprintModel> fingerprintCache;
        private SerializablePool<FaceModel> faceCache;
        private SerializablePool<RoleModel> roleCache;
        /// <summary>
        /// One lock guards all five lists, but the Get methods return the cache's list reference,
        /// so callers use it after the lock is released.
        /// </summary>
        private readonly object _locker = new object();

        private const string employeeFileName = "employeeCache.json";
        private const string deviceFileName = "deviceCache.json";
        private const string fingerprintFileName = "fingerprintCache.json";
        private const string faceFileName = "faceCache.json";
        private const string roleFileName = "roleCache.json";

        /// <summary>
        /// Each kind of data has a fixed path made of the storage directory plus a constant file
        /// name.
        /// </summary>
        private readonly string _employeeCacheFilePath =
	        Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), employeeFileName);

	    private readonly string _deviceCacheFilePath =
	        Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), deviceFileName);

	    private readonly string _fingerprintCacheFilePath =
	        Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), fingerprintFileName);

	    private readonly string _faceCacheFilePath =
	        Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), faceFileName);

	    private readonly string _roleCacheFilePath =
	        Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), roleFileName);
	    
	    public DataCache Cache { get; } = new DataCache();

	    public DataCacheProvider()
	    {
		    lock (_locker)
		    {
			    employeeCache = new SerializablePool<Employee>(_employeeCacheFilePath);
			    fingerprintCache = new SerializablePool<FingerprintModel>(_fingerprintCacheFilePath);
			    deviceCache = new SerializablePool<Controller>(_deviceCacheFilePath);
			    faceCache = new SerializablePool<FaceModel>(_faceCacheFilePath);
			    roleCache = new SerializablePool<RoleModel>(_roleCacheFilePath);
                

			    // The cache lists come from the pools, so the cache starts with whatever each pool
			    // holds once it is constructed.
			    Cache.Employees = employeeCache.List;
			    Cache.Fingerprints = fingerprintCache.List;
			    Cache.Controller = deviceCache.List;
			    Cache.Faces = faceCache.List;
			    Cache.Roles = roleCache.List;
				PluginContext.Log.Info("Settings Cache constructed");
            }

        }
        /// <summary>
        /// A null list is ignored and the cache keeps its previous contents. Otherwise the pool's
        /// list is replaced and the cache is pointed at the pool's List again, and the other Set
        /// methods follow the same rule.
        /// </summary>
        public void SetEmployees(List<Employee> model)
	    {
		    if(model is null)
				return;
					
		    lock (_locker)
		    {
			    employeeCache.List = model;
				// Reading back employeeCache.List instead of model keeps the cache on whatever the
				// pool exposes after the assignment.
				Cache.Employees = employeeCache.List;
		    }
	    }

	    public void SetDevices(List<Controller> model)
	    {
		    if (model is null)
			    return;
		    lock (_locker)
		    {
			    deviceCache.List = model;
				Cache.Controller = deviceCache.List;
		    }
        }

		public void SetFingers(List<FingerprintModel> model)
	    {
		    if (model is null)
			    return;
            lock (_locker)
		    {
                fingerprintCache.List = model;
			    Cache.Fingerprints = fingerprintCache.List;
		    }
	    }

	    public void SetFaces(List<FaceModel> model)
	    {
		    if (model is null)
			    return;			
		    lock (_locker)
		    {
                faceCache.List = model;
			    Cache.Faces = faceCache.List;
		    }
	    }

	    public void SetRoles(List<RoleModel> model)
	    {
		    if (model is null)
			    return;
		    lock (_locker)
		    {
			    roleCache.List = model;
			    Cache.Roles = roleCache.List;
		    }
        }

		/// <summary>
		/// Returns the list under the lock, so it never sees a Set call halfway through swapping
		/// the pool and cache lists.
		/// </summary>
		public List<Employee> GetEmployees()
	    {
		    lock (_locker)
		    {
			    return Cache.Employees;
		    }
	    }

	    public List<FingerprintModel> GetFingers()
	    {
		    lock (_locker)
		    {
			    return Cache.Fingerprints;
		    }
	    }

	    public List<Controller> GetDevices()
	    {
		    lock (_locker)
		    {
			    return Cache.Controller;
		    }
        }

		public List<FaceModel> GetFaces()
	    {
		    lock (_locker)
		    {
			    return Cache.Faces;
		    }
        }

		public List<RoleModel> GetRoles()
	    {
		    lock (_locker)
		    {
			    return Cache.Roles;
		    }
        }

		/// <summary>
		/// The null-conditional calls tolerate a pool that was never created because the
		/// constructor stopped partway.
		/// </summary>
		public void Dispose()
	    {
		    employeeCache?.Dispose();
		    deviceCache?.Dispose();
		    fingerprintCache?.Dispose();
		    faceCache?.Dispose();
		    roleCache?.Dispose();
	    }
    }
}
