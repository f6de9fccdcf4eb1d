using Biometric.Application.Core.Entity;
using Biometric.Application.Core.Entity.Models;
using System.Linq;

namespace Biometric.Application.UI.Model
{
    public sealed class EmployeeItemModel
    {
        private readonly IEntityProvider _entityProvider;

        public Employee Employee { get; }
        /// <summary>
        /// Both flags query the provider on every read and skip soft-deleted records.
        /// </summary>
        public bool HasFace => _entityProvider.GetFaces().Any(f => !f.IsDeleted && f.Owner == Employee.Id);
        public bool HasFingerprint => _entityProvider.GetFingerprints().Any(f => !f.IsDeleted && f.Owner == Employee.Id);
        /// <summary>
        /// Null when none of the employee's roles matches BaseRole.
        /// </summary>
        public string BaseRoleName => Employee.Roles.FirstOrDefault(r => r.Id == Employee.BaseRole)?.Name;

        public EmployeeItemModel(Employee employee)
        {
            Employee = employee;
            _entityProvider = ServiceProvider.GetService<IEntityProvider>();
        }
    }
}
