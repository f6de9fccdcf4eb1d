/*
 * Holds the employee whose face is being registered, set once when the model is built.
 */
using Biometric.Core.Models;

namespace Biometric.Application.UI.Model
{
    public sealed class FaceRegistrationModel
    {
        public Employee Employee { get; init; }

        public FaceRegistrationModel(Employee employee)
        {
            Employee = employee;
        }
    }
}
