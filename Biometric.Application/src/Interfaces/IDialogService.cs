/*
 * Contract for showing a yes/no dialog with custom button texts and a time span, then fetching its
 * answer separately.
 */
using System;
using System.Threading.Tasks;

namespace Biometric.Application.Interfaces
{
    public interface IDialogService
    {
        public Task ShowYesNoDialog(string message,
            string yesButtonText, string noButtonText, TimeSpan time);
        public Task<bool> GetResult();
    }
}
