/*
 * Wraps a device client for one access controller and keeps the controller in step with the
 * application's employee and face records. Configuration methods (time, buttons, event storage,
 * reader intervals, notification listener) build a request from the connection properties, replace
 * out-of-range values with defaults, and pass the device call through HandleRequest, which turns
 * any exception into a logged false. Employee sync reads the controller's employee numbers once,
 * removes ids with no active employee, removes ids of deleted employees, and then posts active
 * employees the controller lacks. Face sync walks the controller's employee ids and, for each one,
 * reconciles the controller face, the stored face with the same image hash, the last written face
 * and the last unconfirmed face, with each step setting flags on the shared Face objects that
 * later steps read.
 */
using Biometric.Application.Models;
using Biometric.Core.Enums;
using Biometric.Core.Interfaces;
using Biometric.Core.Interfaces.Repositories;
using Biometric.Core.Models;
using Biometric.Core.Models.Faces;
using Biometric.DeviceClient;
using Biometric.DeviceClient.Models;
using System.Linq.Expressions;
using Biometric.Application.Extensions;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;


namespace Biometric.Application.Services;

/// <summary>
/// Holds one device client, created in the constructor from the connection properties; the methods
/// dereference it with the null-forgiving operator.
/// </summary>
internal class HikvisionControllerClient : IDisposable
{
    private readonly ILogger<HikvisionControllerClient> _logger;
    private readonly IEmployeeRepository _employeeRepository;
    private readonly ISettingsProvider _settingsProvider;
    private readonly IUnconfirmedFaceRepository _unconfirmedFaceRepository;
    private readonly HikvisionControllerConnectionProperties _controllerSettings;
    /// <summary>
    /// Set once in the constructor; Reconnect is the only method that checks it for null.
    /// </summary>
    private HikvisionClient? _client;

    public HikvisionControllerClient(
        ILogger<HikvisionControllerClient> logger, 
        IEmployeeRepository employeeRepository, 
        ISettingsProvider settingsProvider,
        IUnconfirmedFaceRepository unconfirmedFaceRepository,
        HikvisionControllerConnectionProperties controllerSettings)
    {
        _logger = logger;
        _employeeRepository = employeeRepository;
        _controllerSettings = controllerSettings;
        _settingsProvider = settingsProvider;
        _unconfirmedFaceRepository = unconfirmedFaceRepository;
        _client = new HikvisionClient(controllerSettings.Ip, controllerSettings.WebPort, controllerSettings.Login, controllerSettings.Password, controllerSettings.Timeout);
    }

    /// <summary>
    /// True when the device call completes without throwing; any exception is logged and reported
    /// as false.
    /// </summary>
    public async Task<bool> SetDeviceInfo(int id, string name) => await HandleRequest(_client!.SetDeviceInfo(id, name));

    /// <summary>
    /// A timed-out security check reports offline at once; any other exception from the check
    /// reaches the caller, and only a passed check goes on to ask the device whether it is online.
    /// </summary>
    public async Task<bool> IsOnline()
    {
        try
        {
            await _client!.SecurityCheck();
        }
        catch (TaskCanceledException)
        {
            return false;
        }

        return await _client.IsDeviceOnline();
    }
    /// <summary>
    /// Pushes the current time to the controller; a failure is logged by HandleRequest and reported
    /// as false.
    /// </summary>
    public async Task<bool> UpdateTime() => await HandleRequest(_client!.SetCurrentTime());

    internal async Task<bool> EnableButtons() => await HandleRequest(_client!.SetTimeControllButtonSetting());

    internal async Task<bool> EnableSaveRegisteredPicture() => await HandleRequest(_client!.SetSaveRegisteredPictureSetting());

    /// <summary>
    /// Registers the application as the controller's HTTP notification receiver, then asks the
    /// controller to test that connection; the test runs only if registration succeeded, so the
    /// final success log means both calls passed.
    /// </summary>
    public async Task Reconnect()
    {
        if (_client is null)
            throw new ArgumentNullException(nameof(_client));

        // A null flag counts as enabled; only an explicit false skips registration.
        if (_controllerSettings.IsSendAddressEnabled is not null && _controllerSettings.IsSendAddressEnabled == false)
        {
            _logger.LogInformation("Send address setting is disabled. Skip it");
            return;
        }

        string serverAddress;
        int serverPort;

        // A custom address comes from this controller's own properties; otherwise the
        // application-wide listener address is used, so every controller without a custom address
        // reports to the same endpoint.
        if (_controllerSettings.IsCustomAddressEnabled)
        {
            serverAddress = _controllerSettings.ServerAddress!;
            serverPort = _controllerSettings.ServerPort;
        }
        else
        {
            serverAddress = _settingsProvider.ControllerListenerIp;
            serverPort = _settingsProvider.ControllerListenerPort;
        }

        // Two host entries, ids 1 and 2, carry identical settings: the same path on the chosen
        // address and port, JSON payloads and no HTTP authentication.
        var listener = new XmlNotificationListenerRoot
        {
            HttpHostNotification =
            [
                new XmlNotificationListener
                {
                    Id = 1,
                    Url = "/api/hikvision/",
                    ProtocolType = "HTTP",
                    ParameterFormatType = "JSON",
                    AddressingFormatType = "ipaddress",
                    IpAddress = serverAddress,
                    PortNo = serverPort,
                    HttpAuthenticationMethod = string.Empty
                },
                new XmlNotificationListener
                {
                    Id = 2,
                    Url = "/api/hikvision/",
                    ProtocolType = "HTTP",
                    ParameterFormatType = "JSON",
                    AddressingFormatType = "ipaddress",
                    IpAddress = serverAddress,
                    PortNo = serverPort,
                    HttpAuthenticationMethod = string.Empty
                }
            ]
        };

        var status = await HandleRequest(_client.SetNotififcationListener(listener));

        if (!status)
        {
            _logger.LogError("Error ocured while listener setup on controller");
            return;
        }
        status = await HandleRequest(_client.CheckNotififcationListenerConnection(listener));

        if (!status)
        {
            _logger.LogError("Controller is not connected to listener!");
            return;
        }

        _logger.LogInformation("Listener connected!");
    }

    /// <summary>
    /// An empty or missing button list returns before any slot is touched, leaving the device's
    /// buttons as they were. Otherwise all six slots are written: slot n takes the (n-1)th
    /// configured button, or is disabled and labelled "Empty" when the list is shorter. For
    /// example, with two buttons configured, slots 1 and 2 are enabled with their names and slots 3
    /// to 6 are disabled.
    /// </summary>
    public async Task SetButtonsConfig()
    {
        if (_controllerSettings.Buttons == null || _controllerSettings.Buttons.Count == 0)
        {
            _logger.LogWarning("Buttons not configured");
            return;
        }

        for (var postition = 1; postition <= 6; postition++)
        {
            var button = postition > _controllerSettings.Buttons.Count() ? null : _controllerSettings.Buttons[postition - 1];

            _logger.LogInformation($"Trying to set button {button?.ToString()} with number {postition}");

            // The slot number is cast to ButtonLabelType, and the member name with its first
            // letter lowered becomes the attendance status key sent to the device.
            var label = (ButtonLabelType)postition;

            var setAttendanceStatus = new SetAttendanceStatus()
            {
                Attendance = new AttendanceLabel
                {
                    Enable = button is not null,
                    AttendanceStatus = label.ToString().FirstCharToLowerCase(),
                    Label = button is not null ? button.Name : "Empty"
                },
            };

            // A failure on one slot is logged and does not stop the remaining slots.
            var status = await HandleRequest(_client!.SetCheckInConfiguration(setAttendanceStatus, postition));
                
            _logger.LogInformation($"Set button {button?.ToString()} operation status: {status}, body {JsonConvert.SerializeObject(setAttendanceStatus)}");
        }
    }

    /// <summary>
    /// The storage mode enum name is lowered for the device; a period of zero, a negative one or
    /// one above 86400 falls back to 43200, so 90000 becomes 43200.
    /// </summary>
    public async Task<bool> SetEventStorageSettings()
    {
        var mode = _controllerSettings.StorageMode.ToString().ToLower();
        var period = (_controllerSettings.EventStoragePeriod > 0 && _controllerSettings.EventStoragePeriod <= 86400) ? 
                     _controllerSettings.EventStoragePeriod : 43200;

        return await HandleRequest(_client!.SetEventStorageConfig(mode, period));
    }

    /// <summary>
    /// The recognition interval is kept within 1..10 and otherwise set to 10; the swipe interval is
    /// kept within 1..65535 and otherwise also set to 10, so 0 becomes 10 and 70000 becomes 10.
    /// </summary>
    public async Task<bool> SetReaderSettings()
    {
        var recoginationInterval = _controllerSettings.RecognitionInterval > 0 && _controllerSettings.RecognitionInterval <= 10 ?
                                   _controllerSettings.RecognitionInterval : 10;

        var authenticationInterval = _controllerSettings.InependentSwipeInterval > 0 && _controllerSettings.InependentSwipeInterval <= 65535 ?
                                    _controllerSettings.InependentSwipeInterval : 10;

        return await HandleRequest(_client!.SetReaderConfiguration(recoginationInterval, authenticationInterval));
    }
    /// <summary>
    /// The controller id list is read once and shared by all three steps without being refreshed;
    /// ids removed in the first two steps belong to no active employee, so the push step, which
    /// sends only active employees missing from that list, never sends them.
    /// </summary>
    public async Task SyncControllerAndApplicationEmployeesAsync()
    {
        var employeeIds = await GetEmployeeIdListFromController();

        await RemoveUnknownEmployeesFromController(employeeIds);

        await RemoveDeletedEmployeesFromController(employeeIds);

        await PushEmployeesToController(employeeIds);
    }

    /// <summary>
    /// Ids are parsed with int.Parse while the loop enumerates, outside the per-employee try, so a
    /// non-numeric employee number on the controller ends the whole face sync with an exception.
    /// </summary>
    public async Task SyncControllerAndApplicationFacesAsync()
    {
        var employeeIdsOnController = await GetEmployeeIdListFromController();

        foreach (var employeeId in employeeIdsOnController.Select(int.Parse))
        {
            try
            {
                // The three lookups start together and are awaited with WhenAll, so they run
                // concurrently.
                var getControllerFaceTask = GetFaceFromControllerIfExist(employeeId);
                var lastWritedFaceTask = _employeeRepository.GetLastWritedFaceAsync(employeeId);
                var lastUnconfirmedFaceTask = _employeeRepository.GetLastWritedUnconfirmedFace(employeeId);

                await Task.WhenAll(getControllerFaceTask, lastWritedFaceTask, lastUnconfirmedFaceTask);

                var controllerFace = await getControllerFaceTask;
                var lastWritedFace = await lastWritedFaceTask;
                var lastUnconfirmedFace = await lastUnconfirmedFaceTask;

                Face? applicationFace = null;

                // The stored copy of the controller face is found by image hash, so a controller
                // image whose hash matches a stored face counts as already known.
                if (controllerFace?.Face is not null)
                {
                    applicationFace = await _employeeRepository.GetFaceByEmployeeAsync(employeeId, f => f.ImageHashCode == controllerFace.Face.ImageHashCode);
                }

                _logger.LogTrace("Controller face {face}", controllerFace?.Face);
                _logger.LogTrace("Last writed face {face}", lastWritedFace);
                _logger.LogTrace("Application face {face}", applicationFace);

                // The order of these calls matters: each helper may set IsDeleted on the
                // controller, stored or last written face, and the next helper and the final push
                // check read those flags.
                await SaveFaceFromControllerIfNecessary(controllerFace?.Face, applicationFace, lastWritedFace);
                await RemoveFaceFromControllerIfNecessary(controllerFace?.Face, applicationFace, lastWritedFace);
                await PushUnconfirmedFaceToControllerIfNecessery(employeeId, lastUnconfirmedFace, applicationFace);

                // Push latest face to controller only if it does not exist or it is deleted
                if (controllerFace is null || (controllerFace.Face is not null && controllerFace.Face.IsDeleted))
                {
                    // A failed download yields a DTO with a null face, which matches neither
                    // branch, so nothing is pushed then; only a controller with no image, or one
                    // whose face a helper above just flagged deleted, gets the last written face.
                    await PushLastWritedFaceToControllerIfNecessery(applicationFace, lastWritedFace);
                }
                
                _logger.LogTrace("Faces have been successfully synchronized for an employee with an external id {externalEmployeeId}", employeeId);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error occured while trying to sync face for employee with external id {externalEmployeeId}",
                    employeeId);
            }
        }
    }

    /// <summary>
    /// Stores a controller face only when no stored face has its hash. If the last written face has
    /// a different hash, older faces are marked deleted and the in-memory last written face is
    /// flagged, which stops PushLastWritedFaceToControllerIfNecessery from pushing it back later in
    /// the same pass.
    /// </summary>
    private async Task SaveFaceFromControllerIfNecessary(Face? controllerFace, Face? applicationFace, Face? lastWritedFace)
    {
        if (controllerFace is null || applicationFace is not null)
            return;
        _logger.LogTrace("Trying to save this face {face} from controller", controllerFace);

        await _employeeRepository.SaveFaceByEmployee(controllerFace);

        if (lastWritedFace is null || lastWritedFace.ImageHashCode == controllerFace.ImageHashCode)
            return;

        _logger.LogTrace("The previous recorded face does not match the current one, delete all previous ones");
        await _employeeRepository.MarkOldFacesAsDeleted(controllerFace);

        lastWritedFace.IsDeleted = true;
    }

    /// <summary>
    /// Acts when the controller image matches a stored face that is marked deleted. If that face is
    /// also the last written one it is left alone; otherwise it is deleted from the controller and
    /// the controller face is flagged deleted, which lets the sync loop push the last written face
    /// next.
    /// </summary>
    private async Task RemoveFaceFromControllerIfNecessary(Face? controllerFace, Face? applicationFace, Face? lastWritedFace)
    {
        if (controllerFace is null || applicationFace is null || !applicationFace.IsDeleted)
            return;

        if (lastWritedFace is not null && lastWritedFace.ImageHashCode == applicationFace.ImageHashCode)
            return;

        _logger.LogTrace("Trying to remove face {face} from controller", applicationFace);
        await RemoveFace(applicationFace);

        controllerFace.IsDeleted = true;
    }

    /// <summary>
    /// Replaces the controller face with a pending one and records whether the controller took it.
    /// Acceptance is judged by reading the face back: a face found is stored and its internal id
    /// linked to the pending record, while none found marks it not accepted.
    /// </summary>
    private async Task PushUnconfirmedFaceToControllerIfNecessery(int employeeExternalId, UnconfirmedFace? unconfirmedFace, Face? applicationFace)
    {
        if (unconfirmedFace is null)
            return;

        _logger.LogTrace("Trying to push unconfirmed face {unconfirmedFace}", unconfirmedFace);
        if (applicationFace is not null)
        {
            _logger.LogTrace("First, trying to delete the existing face {face} from the controller", applicationFace);
            // HandleRequest absorbs the exception, so a failed delete returns here and the pending
            // record's status and sync flag stay unchanged for a later run.
            var result = await HandleRequest(RemoveFace(applicationFace));

            if (!result)
                return;
        }

        try
        {
            await PushUnconfirmedFace(employeeExternalId, unconfirmedFace);
            _logger.LogTrace("Trying to get a newly pushed face {face}", unconfirmedFace);

            // A read-back whose download throws returns a DTO with a null face, which is treated
            // the same as not accepted.
            var confirmedFaceDto = await GetFaceFromControllerIfExist(employeeExternalId);
            var confirmedFace = confirmedFaceDto?.Face;

            if (confirmedFace is null)
            {
                unconfirmedFace.Status = FaceConfirmationStatus.NotAccepted;
                _logger.LogTrace("Unconfirmed face {face} was not accepted", unconfirmedFace);
                return;
            }

            await _employeeRepository.SaveFaceByEmployee(confirmedFace);

            unconfirmedFace.Status = FaceConfirmationStatus.Accepted;
            unconfirmedFace.FaceInternalId = confirmedFace.InternalId;

            _logger.LogTrace("Unconfirmed face {face} was confirmed", unconfirmedFace);

            if (applicationFace is not null)
            {
                _logger.LogTrace("Delete all previous faces for employee with external id {externalEmployeeId}", employeeExternalId);
                // Flagging the old stored face here lets later checks in the same pass see it as
                // deleted.
                await _employeeRepository.MarkOldFacesAsDeleted(confirmedFace);
                applicationFace.IsDeleted = true;
            }
        }
        catch (Exception e)
        {
            // On any failure the previous face, already deleted from the controller above, is
            // pushed back so the employee is not left without one.
            unconfirmedFace.Status = FaceConfirmationStatus.NotAccepted;
            _logger.LogError(e, "Failed to confirm unconfirmed face {face}", unconfirmedFace);

            if (applicationFace is not null)
            {
                _logger.LogTrace("Trying to repair previous face {face}", applicationFace);
                var result = await HandleRequest(PushFace(applicationFace));

                _logger.LogTrace("Repair previous face command result: {status}", result);
            }
        }
        finally
        {
            // Runs on every path past the delete step, so each attempt's status is saved with the
            // record flagged as not yet synced to the server.
            unconfirmedFace.IsSyncedToServer = false;
            _unconfirmedFaceRepository.Save(unconfirmedFace);
        }
    }
    
    /// <summary>
    /// Pushes the last written face only when no live stored copy of the controller image exists
    /// (none found, or flagged deleted) and the last written face exists and is not flagged
    /// deleted; &amp;&amp; binds tighter than ||, so the first clause is "stored copy present and
    /// not deleted".
    /// </summary>
    private async Task PushLastWritedFaceToControllerIfNecessery(Face? applicationFace, Face? lastWritedFace)
    {
        if (applicationFace is not null && applicationFace.IsDeleted is false || lastWritedFace is null || lastWritedFace.IsDeleted)
            return;

        _logger.LogTrace("Trying to push face {face} to controller", lastWritedFace);
        await PushFace(lastWritedFace);
    }

    /// <summary>
    /// Employees are read from the repository 100 at a time, filtered to those not deleted whose
    /// external id, as text, is absent from the controller list. Each failed post is logged and
    /// skipped, and the final count includes only successful posts.
    /// </summary>
    private async Task PushEmployeesToController(IEnumerable<string> employeeIdsOnController)
    {
        int count = 0;
        await foreach (var batch in _employeeRepository.GetEntitiesInBatchesAsync<Employee>(e => !e.IsDeleted && !employeeIdsOnController.Any(id => e.ExternalId.ToString() == id), 100))
        {
            foreach (var employee in batch)
            {
                var result = await HandleRequest(PushEmployee(employee));

                if (!result)
                {
                    _logger.LogError("Failed post employee {employee} to controller!", employee);
                    continue;
                }

                _logger.LogInformation("Employee {employee} was successfully sent to controller", employee);
                count++;
            }
        }
        _logger.LogInformation("{count} employees successfully sent to controller", count);
    }

    /// <summary>
    /// Collects every active external id, then deletes in one request each controller id that
    /// matches none of them as text; for example, controller ids 5 and 9 with active ids 5 and 7
    /// send only 9. A failed request is logged by HandleRequest and the method returns without
    /// further logging.
    /// </summary>
    private async Task RemoveUnknownEmployeesFromController(IEnumerable<string> employeeIdsOnController)
    {
        var activeEmployeeIds = new List<int>();

        await foreach (var batch in _employeeRepository.GetEntitiesInBatchesAsync<Employee>(e => !e.IsDeleted, 100))
        {
            activeEmployeeIds.AddRange(batch.Select(e => e.ExternalId));
        }

        // This sequence is lazy, so Any, the delete request and Count each re-run the comparison
        // against the list.
        var employeeIdsToDelete = employeeIdsOnController.Where(id => !activeEmployeeIds.Any(e => e.ToString() == id));

        if (!employeeIdsToDelete.Any())
        {
            _logger.LogInformation("Deleted employees not found");
            return;
        }

        var result = await HandleRequest(RemoveEmployees(employeeIdsToDelete));

        if (!result)
            return;

        _logger.LogInformation($"The request to remove {employeeIdsToDelete.Count()} deleted employees from was successfully executed ");
    }

    /// <summary>
    /// Deletes in one request every controller id that matches, as text, the external id of an
    /// employee marked deleted.
    /// </summary>
    private async Task RemoveDeletedEmployeesFromController(IEnumerable<string> employeeIdsOnController)
    {
        var deletedEmployees = new List<int>();

        await foreach (var batch in _employeeRepository.GetEntitiesInBatchesAsync<Employee>(e => e.IsDeleted, 100))
        {
            deletedEmployees.AddRange(batch.Select(e => e.ExternalId));
        }

        var employeeIdsToDelete = employeeIdsOnController.Where(id => deletedEmployees.Any(e => e.ToString() == id));

        if (!employeeIdsToDelete.Any())
        {
            _logger.LogInformation("Controller does not have any deleted employees to delete");
            return;
        }

        var result = await HandleRequest(RemoveEmployees(employeeIdsToDelete));

        if (!result)
            return;

        _logger.LogInformation($"The request to remove {employeeIdsToDelete.Count()} deleted employees from controller was successfully executed ");
    }

    /// <summary>
    /// Pages through the controller's user list 30 at a time with a fresh search id per request,
    /// advancing the position by the number of matches returned. The loop stops when the collected
    /// count reaches the reported total, so a total of 70 takes pages of 30, 30 and 10. The result
    /// is a lazily concatenated sequence that is enumerated again by each later Count, Any and
    /// loop.
    /// </summary>
    private async Task<IEnumerable<string>> GetEmployeeIdListFromController()
    {
        var maxResults = 30;
        var searchPosition = 0;
        var totalMatches = 0;

        IEnumerable<string> idsOnController = new List<string>();

        do
        {
            var search = new SearchEmp
            {
                UserInfoSearchCond = new UserInfoSearchCond
                {
                    SearchID = Guid.NewGuid().ToString(),
                    MaxResults = maxResults,
                    SearchResultPosition = searchPosition
                }
            };

            var result = await _client!.SearchEmployee(search);

            // A missing response, search block or user list ends paging early and returns the ids
            // collected so far.
            if (result == null || result.UserInfoSearch == null || result.UserInfoSearch.UserInfo == null)
            {
                break;
            }

            searchPosition += result.UserInfoSearch.NumOfMatches;
            totalMatches = result.UserInfoSearch.TotalMatches;

            var idsToAdd = result.UserInfoSearch.UserInfo.Select(r => r.EmployeeNo);

            _logger.LogDebug("Collected employee IDs from controller: {count}, searchPosition: {searchPosition}, totalMatches: {totalMatches}",
                idsToAdd.Count(), searchPosition, totalMatches);

            idsOnController = idsOnController.Concat(idsToAdd);
        }
        while (idsOnController.Count() < totalMatches);

        _logger.LogInformation("Total employees count on controller: {count}", idsOnController.Count());

        return idsOnController;
    }

    /// <summary>
    /// Returns null when the controller has no image for the employee, and a DTO with a null face
    /// when the lookup or download throws; the sync loop treats these two cases differently. Only
    /// the first match is used: its image is downloaded as base64, encrypted for storage, and
    /// hashed so it can be compared with stored faces by ImageHashCode.
    /// </summary>
    private async Task<ControllerFaceDto?> GetFaceFromControllerIfExist(int employeeId)
    {
        try
        {
            // Queries face library 1 of type blackFD by the employee's external id, the same
            // library and id keys PushFace writes to.
            var img = new Img
            {
                SearchResultPosition = 0,
                MaxResults = 30,
                FaceLibType = "blackFD",
                FDID = "1",
                FPID = employeeId.ToString()
            };

            var imgEmployee = await _client!.GetImg(img);

            if (imgEmployee is null || imgEmployee.MatchList is null)
            {
                return null;
            }

            _logger.LogInformation("Found image for employee {id}", employeeId);

            var base64 = await _client.DownloadBase64Image(imgEmployee.MatchList[0].FaceURL);
            var encrypt = FaceEncryptor.EncryptString(base64);
            var hash = FaceEncryptor.TryCalculateFaceHashCode(base64);

            _logger.LogInformation("Image hash: {hash}", hash);

            var face = new Face
            {
                FaceModelData = imgEmployee.MatchList[0].ModelData!,
                EmployeeExternalId = employeeId,
                FaceImg = encrypt,
                ImageHashCode = hash
            };

            return new ControllerFaceDto
            {
                Face = face,
                IsDownloaded = true,
            };

        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to get face for employee {employeeId}", employeeId);

            return new ControllerFaceDto
            {
                Face = null,
                IsDownloaded = false
            };
        }
    }

    /// <summary>
    /// Awaits the given task and turns any exception into a logged false, so callers check a
    /// boolean instead of catching. The task is already running when it is passed in, so the
    /// request goes out even if the result is ignored.
    /// </summary>
    private async Task<bool> HandleRequest(Task task)
    {
        try
        {
            await task;
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error on request handle");
            return false;
        }
    }

    /// <summary>
    /// Builds a normal user record whose validity runs from now for ten years in local time, with
    /// rights to door 1 on plan template 1.
    /// </summary>
    private async Task PushEmployee(Employee employee)
    {
        EmployeeJson employeeJson = new()
        {
            UserInfo = new()
            {
                EmployeeNo = employee.ExternalId.ToString(), 
                Name = employee.Name!,
                UserType = "normal",
                Gender = "unknown",
                LocalUIRight = false,
                MaxOpenDoorTime = 0,
                Valid = new()
                {
                    Enable = true,
                    BeginTime = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"),
                    EndTime = DateTime.Now.AddYears(10).ToString("yyyy-MM-ddTHH:mm:ss"),
                    TimeType ="local",
                },
                DoorRight = "1",
                RightPlan =
                [
                    new RightPlan { DoorNo = 1, PlanTemplateNo = "1" }
                ],
                UserVerifyMode = ""
            }
        };

        await _client!.PostEmployee(employeeJson);
    }

    /// <summary>
    /// Sends all the given ids in one delete request.
    /// </summary>
    private async Task RemoveEmployees(IEnumerable<string> employeeIds)
    {
        var deleteEmployeesRequest = new DeleteEmp
        {
            UserInfoDelCond = new()
            {
                EmployeeNoList = employeeIds.Select(id => new EmployeeNoList { EmployeeNo = id }).ToArray()
            }
        };

        await _client!.DeleteEmployee(deleteEmployeesRequest);
    }

    /// <summary>
    /// Decrypts the stored image back to base64 and sends it to face library 1 under the face's
    /// employee external id.
    /// </summary>
    private async Task PushFace(Face face)
    {
        var faceBase64 = FaceEncryptor.DecryptString(face.FaceImg);

        var img = new PutFace
        {
            FaceLibType = "blackFD",
            FDID = "1",
            FPID = face.EmployeeExternalId.ToString()
        };

        var jsonImg = JsonConvert.SerializeObject(img);

        var response = _client!.SendEmployeeFace(faceBase64, jsonImg);

        _logger.LogTrace("Face {face} pushed to controller, response: {response}", face, response);
    }

    /// <summary>
    /// Same upload as PushFace, keyed by the given employee id because the pending record is
    /// addressed by that id here.
    /// </summary>
    private async Task PushUnconfirmedFace(int employeeId, UnconfirmedFace face)
    {
        var faceBase64 = FaceEncryptor.DecryptString(face.FaceImg);

        var img = new PutFace
        {
            FaceLibType = "blackFD",
            FDID = "1",
            FPID = employeeId.ToString()
        };

        var jsonImg = JsonConvert.SerializeObject(img);

        var response = _client!.SendEmployeeFace(faceBase64, jsonImg);

        _logger.LogTrace("Face {face} pushed to controller, response: {response}", face, response);
    }

    /// <summary>
    /// The delete request carries only the employee id, with no image or hash, so the controller is
    /// asked to remove the face it holds under that id.
    /// </summary>
    private async Task RemoveFace(Face face)
    {
        var deleteFace = new DelFaceRecord
        {
            FPID =
            [
                new FaceToDelete { Value = face.EmployeeExternalId.ToString() }
            ]
        };

        await _client!.DeleteFace(deleteFace);
    }

    public void Dispose()
    {
    }

    /// <summary>
    /// Pairs the downloaded face with whether the lookup and download completed without an
    /// exception.
    /// </summary>
    private class ControllerFaceDto
    {
        public Face? Face { get; set; }
        public bool IsDownloaded { get; set; }
    }
}
