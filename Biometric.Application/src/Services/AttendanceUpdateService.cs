using Biometric.ApiClient;
using Biometric.Application.Core.Mapping;
using Biometric.Application.Interfaces;
using Biometric.Core.Interfaces.Repositories;
using Biometric.Core.Models;
using Microsoft.Extensions.Logging;

namespace Biometric.Application.Services
{
    /// <summary>
    /// Pushes an attendance to the Biometric server: one without its server id is posted, one with it is
    /// patched. The server's answer gives the id, and the attendance is stored as pushed; when the server
    /// cannot be reached it stays not pushed, for the next data synchronization.
    /// </summary>
    public class AttendanceUpdateService : IAttendanceUpdateService
    {
        private readonly ILogger<AttendanceUpdateService> _logger;
        private readonly IClient _client;
        private readonly Mapper _mapper;
        private readonly IAttendanceRepository _attendanceRepository;

        public AttendanceUpdateService(ILogger<AttendanceUpdateService> logger, IClient client, Mapper mapper, IAttendanceRepository attendanceRepository)
        {
            _logger = logger;
            _client = client;
            _mapper = mapper;
            _attendanceRepository = attendanceRepository;
        }

        public async Task PostOrPatchAttendanceAsync(Attendance attendance)
        {
            try
            {
                var model = _mapper.Map(attendance);
                var pushed = attendance.Id == 0
                    ? await _client.PostAttendanceAsync(model)
                    : await _client.PatchAttendanceAsync(attendance.Id, model);
                attendance.Id = pushed.Id;
                attendance.IsPushedToAcs = true;
                _attendanceRepository.UpdateAttendance(attendance);
                _logger.LogInformation("Attendance {attendance} pushed", attendance);
            }
            catch (Exception e)
            {
                _logger.LogWarning(e, "Attendance {attendance} was not pushed", attendance);
            }
        }
    }
}
