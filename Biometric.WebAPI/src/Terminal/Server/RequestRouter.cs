/*
 * Chooses a mediator command by path prefix and returns the response body text for TerminalServer
 * to write. Prefixes are tested in order and compared against the lowercased path, and unmatched
 * paths fall back to the raw-body command. Failures are reported by throwing, and the caller turns
 * them into a 400 with the exception message.
 */
using Biometric.WebAPI.Requests.ProcessHikvisionRequest;
using Biometric.WebAPI.Requests.ProcessIronLogicRequest;
using Biometric.WebAPI.Requests.ProcessMobileRequest;
using Biometric.WebAPI.Terminal.Server.Contracts.Mobile;
using System.Text.Json;

namespace Biometric.WebAPI.Terminal.Server;

public class RequestRouter: IRequestRouter
{
    private readonly IMediator _mediator;

    public RequestRouter(IMediator mediator)
    {
        _mediator = mediator;
    }
    public async Task<string> Handle(string route, string body)
    {
        // Stays empty for branches that produce no body, so the client gets an empty 200.
        string responseString = string.Empty;
        if (route.StartsWith("/api/hikvision/"))
        {
            var request = new ProcessHikvisionRequestCommand
            {
                RequestBody = body
            };
            await _mediator.Send(request);
        }
        else if (route.StartsWith("/api/ironlogic/"))
        {
            var request = new ProcessIronLogicRequestCommand { RequestBody = body };
            var response = await _mediator.Send(request);
            // The command's Result is serialized to JSON to form the response body.
            responseString = JsonSerializer.Serialize(response.Result);
        }
        else if (route.StartsWith("/api/terminal/"))
        {
            throw new NotImplementedException();
        }
        else if(route.StartsWith("/api/mobile/ping/"))
        {
            responseString = "OK";
        }
        else if(route.StartsWith("/api/mobile/processevent/"))
        {
            // A null or empty body throws ArgumentException, which the caller reports as 400.
            if(string.IsNullOrEmpty(body))
               throw new ArgumentException("Пустой запрос");

            // The camel-case policy maps JSON keys such as pmid to Pmid, and a literal null body
            // deserializes to null, which is rejected below.
            var data = System.Text.Json.JsonSerializer.Deserialize<MobileAttendanceRequest>(body, new System.Text.Json.JsonSerializerOptions
            {
                PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.CamelCase,
            });

            if(data == null)
                throw new ArgumentException("Не удалось распарсить запрос");

            var request = new ProcessMobileRequestCommand
            {
                Pmid = data.Pmid,
                Id = data.Attendance.Id,
                EmployeeId = data.Attendance.EmployeeId,
                RoleId = data.Attendance.RoleId,
                TerminalGroupId = data.Attendance.TerminalGroupId,
                IsSentToTerminal = data.Attendance.IsSentToTerminal,
                OpenedAt = data.Attendance.OpenedAt,
                ClosedAt = data.Attendance.ClosedAt,
            };

            var result = await _mediator.Send(request);
            // The result text becomes the body, but when IsError is set it becomes the exception
            // message instead and reaches the client with status 400.
            responseString = result.Result;
            if(result.IsError)
                throw new Exception(result.Result);
        }
        else
        {
            var request = new ProcessHikvisionRequestCommand { RequestBody = body };
            await _mediator.Send(request);
        }
        return responseString;
    }
}
