/*
 * Drives fingerprint enrollment for one employee through a registration service resolved from the
 * static service provider. A command registers a finger by its number and then raises a change
 * notice, so the view re-reads the fingerprint list from the repository. Each image event from the
 * service is passed on as a change notice for the live scan image. TryInitialize and Dispose go
 * straight to the service, so the service is disposed together with this model.
 */
using Biometric.Application.Core.Services;
using Biometric.Core.Interfaces.Repositories;
using Biometric.Core.Models;
using Biometric.UI.Common;
using Microsoft.Extensions.Logging;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Biometric.Application.UI.Model
{
    public sealed class FingerprintRegistrationModel : INotifyPropertyChanged, IDisposable
    {
        private readonly ILogger<FingerprintRegistrationModel> _logger;
        private readonly IEmployeeRepository _employeeRepository;
        private readonly FingerprintRegistrationService _fingerprintRegistrationService;

        public Employee Employee { get; init; }
        /// <summary>
        /// Each read queries by the employee's internal id and blocks on the async batches. It then
        /// gathers that employee's prints and drops the soft-deleted ones.
        /// </summary>
        public IEnumerable<Fingerprint> Fingerprints => _employeeRepository.GetEmployeesWithFullDataAsync(e => e.InternalId == Employee.InternalId)
            .ToBlockingEnumerable().SelectMany(b => b).SelectMany(e => e.Fingerprints).Where(e => !e.IsDeleted);

        /// <summary>
        /// Registers the finger whose number is the parameter.
        /// </summary>
        public ICommand RegisterCommand => new AsyncRelayCommand<object>(async number =>
        {
            // The command parameter arrives as an object, so Convert.ToInt32 turns it into the
            // finger number; a non-numeric parameter throws here.
            await RegisterTemplate(Convert.ToInt32(number), FingerprintRegistrationService.ActionMode.Register);
            // The notice is raised whether or not registration succeeded, because the returned
            // flag is not checked.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Fingerprints)));
        });
        public BitmapImage FingerprintImage => _fingerprintRegistrationService.Image;

        public event PropertyChangedEventHandler? PropertyChanged;

        public FingerprintRegistrationModel(Employee employee)
        {
            Employee = employee;
            _logger = ServiceProvider.GetService<ILogger<FingerprintRegistrationModel>>();
            _employeeRepository = ServiceProvider.GetService<IEmployeeRepository>();
            _fingerprintRegistrationService = ServiceProvider.GetService<FingerprintRegistrationService>();
            // The handler carries no image of its own. Bindings then read FingerprintImage, which
            // returns the service's current image.
            _fingerprintRegistrationService.ImageRecived += () => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FingerprintImage)));
        }

        public bool TryInitialize() => _fingerprintRegistrationService.TryInitialize();

        public async Task<bool> RegisterTemplate(int number, FingerprintRegistrationService.ActionMode mode)
        {
            // Only the success flag of the service result is returned; its status is not passed
            // back.
            return (await _fingerprintRegistrationService.ExecuteFingerprintAction(Employee, number, mode)).IsSuccessful;
        }

        public void Dispose() => _fingerprintRegistrationService.Dispose();
    }
}
