using Biometric.Core.Models;
using System.Linq;

namespace Biometric.Application.UI.Model
{
    public sealed class EmployeeItemModel
    {
        public Employee Employee { get; }
        /// <summary>
        /// Both flags read the employee's faces and prints as loaded with it, and skip soft-deleted records.
        /// </summary>
        public bool HasFace => Employee.Faces.Any(f => !f.IsDeleted);
        public bool HasFingerprint => Employee.Fingerprints.Any(f => !f.IsDeleted);
        /// <summary>
        /// Null when none of the employee's roles matches BaseRole.
        /// </summary>
        public string? BaseRoleName => Employee.Roles.FirstOrDefault(r => r.Id == Employee.BaseRole)?.Name;

        public EmployeeItemModel(Employee employee)
        {
            Employee = employee;
        }
    }
}
