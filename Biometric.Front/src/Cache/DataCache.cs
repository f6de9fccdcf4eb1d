/*
 * Holds in-memory lists of controllers, employees, fingerprints, faces and roles, each starting
 * empty, which DataCacheProvider fills and hands out.
 */
using System.Collections.Generic;
using Biometric.ApiClient.Models;

namespace Biometric.Front.Cache
{
	public class DataCache
	{
		public List<Controller> Controller { get; set; } = new List<Controller>();
		public List<Employee> Employees { get; set; } = new List<Employee>();
		public List<FingerprintModel> Fingerprints { get; set; } = new List<FingerprintModel>();
		public List<FaceModel> Faces { get; set; } = new List<FaceModel>();
		public List<RoleModel> Roles { get; set; } = new List<RoleModel>();
    }
}
