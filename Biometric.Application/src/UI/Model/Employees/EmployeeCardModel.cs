/*
 * Exposes one employee's name, card, role names and base role name for display. Every property
 * reads the employee set once through SetEmployee, so that call must come first.
 */
using Biometric.Core.Models;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Linq;

namespace Biometric.Application.UI.Model.Employees
{
    public class EmployeeCardModel
    {
        private readonly ILogger<EmployeeCardModel> _logger;

        public Employee Employee { get; private set; }

        public string Name => Employee.Name;

        public string Card => Employee.Card;

        /// <summary>
        /// Looks up the role whose id equals BaseRole; gives null when no role matches.
        /// </summary>
        public string BaseRole => Employee.Roles.FirstOrDefault(r => r.Id == Employee.BaseRole)?.Name;

        public IEnumerable<string> Roles => Employee.Roles.Select(r => r.Name);

        public EmployeeCardModel()
        {
        }

        public void SetEmployee(Employee employee)
        {
            if (employee == null || Employee != null) return;
            Employee = employee;
        }
    }
}
