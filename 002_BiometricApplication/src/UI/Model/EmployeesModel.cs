using Biometric.Application.Core.Entity;
using Biometric.Application.Core.Entity.Models;

namespace Biometric.Application.UI.Model
{
    public sealed class EmployeesModel
    {
        private readonly IEntityProvider _entityProvider;
        /// <summary>
        /// Fetched from the provider on every read rather than cached.
        /// </summary>
        public IEnumerable<Employee> Employees => _entityProvider.GetEmployees();

        public EmployeesModel()
        {
            _entityProvider = ServiceProvider.GetService<IEntityProvider>();
        }
    }
}
