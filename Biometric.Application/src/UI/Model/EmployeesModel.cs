/*
 * Lists the employees that are not soft-deleted, using a repository resolved from the static
 * service provider when the model is built.
 */
using Biometric.Core.Interfaces.Repositories;
using Biometric.Core.Models;

namespace Biometric.Application.UI.Model
{
    public sealed class EmployeesModel
    {
        private readonly IEmployeeRepository _employeeRepository;
        /// <summary>
        /// Each read runs the query again and blocks the caller until the async batches are
        /// consumed, then flattens them into one sequence.
        /// </summary>
        public IEnumerable<Employee> Employees => _employeeRepository.GetEmployeesWithFullDataAsync(e => !e.IsDeleted).ToBlockingEnumerable().SelectMany(b => b);

        public EmployeesModel()
        {
            _employeeRepository = ServiceProvider.GetService<IEmployeeRepository>();
        }
    }
}
