/*
 * Contract for asynchronously posting or patching one attendance record.
 */
using Biometric.Core.Models;
using System.Threading.Tasks;

namespace Biometric.Application.Interfaces
{
    public interface IAttendanceUpdateService
    {
        public Task PostOrPatchAttendanceAsync(Attendance attendance);
    }
}
