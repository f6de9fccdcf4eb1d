/*
 * Keeps the application up to date from an update server whose base address comes from the
 * UpdateRepository configuration key. DownloadAndInstall is the one entry point for manual calls
 * and for the 12-hour timer. It brings the stored version setting in line with the running
 * assembly and fetches rules.json. If a download is warranted, it saves the latest zip into an
 * updates folder under AppData. It then unpacks any downloaded zip and compares the unpacked dll's
 * file version with the running assembly; if the unpacked one is newer, it launches the separate
 * updater executable and shuts the WPF application down. The timer is paused while a run is in
 * progress and re-enabled afterwards.
 */
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Windows;
using Biometric.Application.Core.Settings;
using Biometric.Application.Interfaces;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

using Newtonsoft.Json;

using Timer = System.Timers.Timer;

namespace Biometric.Application.Core.Services.Updater;

public sealed class ApplicationUpdater : IApplicationUpdater
{
    private readonly ILogger<ApplicationUpdater> _logger;
    private readonly SettingsProvider _settingsProvider;
    /// <summary>
    /// Used both as BaseAddress and as a prefix joined directly to file names such as rules.json,
    /// so it has to end with a separator for those file names to resolve.
    /// </summary>
    private readonly string _url;
    /// <summary>
    /// Timeout in milliseconds, applied only to fetching rules.json; the zip download sets its own
    /// five-minute timeout.
    /// </summary>
    private readonly int _timeout;
    /// <summary>
    /// The downloaded zip and its unpacked contents, including the updater executable, all live in
    /// this one folder.
    /// </summary>
    private readonly string _updatesFolder;
    /// <summary>
    /// Version of the running assembly, compared with rules.Latest and written back into the
    /// settings.
    /// </summary>
    private readonly Version _currentVersion;
    private readonly string _assemblyName;
    private readonly Timer _timer;

    /// <summary>
    /// Becomes true once a check sees a newer latest version, and is never set back to false after
    /// that.
    /// </summary>
    public bool IsUpdateAvaibleToDownload { get; private set; }

    public ApplicationUpdater(ILogger<ApplicationUpdater> logger, IConfiguration configuration, SettingsProvider settingsProvider)
    {
        _logger = logger;
        // Only a missing key throws here; whether the value is a valid URI is not known until a
        // request builds a Uri from it.
        _url = configuration.GetSection("UpdateRepository").Value ?? throw new ArgumentNullException("Update repository server address are null or empty!");
        _settingsProvider = settingsProvider;
        _timeout = 10000;
        _updatesFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Biometric", "updates");
        _currentVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version
            ?? throw new ArgumentNullException("Failed to get assembly name.");
        _assemblyName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name
            ?? throw new ArgumentNullException("Failed to get assembly name.");
        // A System.Timers.Timer is created stopped and is first enabled in the finally block of
        // DownloadAndInstall, so the 12-hour cycle starts only after the first call.
        _timer = new Timer(TimeSpan.FromHours(12));
        _timer.Elapsed += OnTimedEvent;
        this.IsUpdateAvaibleToDownload = false;
    }

    /// <summary>
    /// Runs on a thread-pool thread; DownloadAndInstall catches and logs its own errors, so none of
    /// them reach the timer.
    /// </summary>
    private void OnTimedEvent(object source, System.Timers.ElapsedEventArgs e)
    {
        this._logger.LogDebug("Run updater by timer...");
        this.DownloadAndInstall();
    }

    public async Task DownloadAndInstall(bool isManualUpdate = false)
    {
        try
        {
            // If the stored ApplicationVersion is not a parsable version, the Version constructor
            // throws and the whole run ends in the catch below without checking for updates.
            this._logger.LogDebug("Run updater...");
            // Stopping the timer keeps a timed run from starting while this one is still working;
            // the finally block restarts it whether the run succeeds or fails.
            _timer.Enabled = false;

            // Обновление версии в настройках после обновления через updater
            if (new Version(this._settingsProvider.ApplicationVersion) != this._currentVersion)
            {
                this._settingsProvider.ApplicationVersion = this._currentVersion.ToString();
            }

            // The order matters: the download runs before the install, so a zip fetched in this
            // run is installed in the same run, and because download errors are swallowed inside
            // DownloadUpdateIfRequired, a zip downloaded earlier can still be installed.
            var rules = await GetUpdateRules();
            // Пытаемся скачать новую версию, если она доступна
            await DownloadUpdateIfRequired(rules, isManualUpdate); 
            // Пытаемся установить ранее скаченное обновление (если оно есть)
            await InstallUpdate(rules); 
        }
        catch (Exception e)
        {
            // Errors from fetching rules.json or from installing end here and are only logged, so
            // the caller's task completes normally.
            _logger.LogError($"Update error: {e}");
        }
        finally
        {
            _timer.Enabled = true;
        }      
    }

    /// <summary>
    /// Installs whatever matching zip is in the updates folder, whichever version it holds; whether
    /// to go ahead depends on the file version of the unpacked dll.
    /// </summary>
    private async Task InstallUpdate(UpdateRules rules)
    {
        try
        {
            // Получаем название ранее скаченного архива, если он есть
            var fileName = GetDownloadedUpdateFileName();
            // An empty name means there is no updates folder or no matching zip, so nothing is
            // installed and the run ends normally.
            if (string.IsNullOrEmpty(fileName))
            {
                _logger.LogInformation("No found any downloaded updates...");
                return;
            }

            // Распаковываем архив
            UnzipDownloadedFile(fileName);

            // Проверяем полученную версию библиотеки с текущей версией
            var updatedAssemblyVersion = new Version(System.Diagnostics.FileVersionInfo.GetVersionInfo($"{Path.Combine(_updatesFolder, _assemblyName)}.dll").FileVersion);            
            var assemblyVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            if (updatedAssemblyVersion <= assemblyVersion)
            {
                _logger.LogInformation($"No update required, current version is {assemblyVersion}, downloaded version is {updatedAssemblyVersion}");
                return;
            }

            // Настройка аргументов для запуска обновления
            var updaterPath = Path.Combine(_updatesFolder, "Biometric.Updater.exe");
            this._logger.LogInformation("Run updater by path: " + updaterPath);
            // Folder of the running dll, found by cutting "\<assembly name>.dll" off its full
            // path, for example C:\App\X.dll becomes C:\App when X is the assembly name; it is
            // passed as the updater's destination argument.
            var updatedVersionFolder = System.Reflection.Assembly.GetExecutingAssembly().Location.Replace(string.Format("\\{0}.dll", this._assemblyName), "");
            // Both paths are wrapped in double quotes so that a path containing spaces stays a
            // single argument; the source folder goes first and the destination second.
            var newVersionSourceDirArg = $"\"{_updatesFolder}\"";           
            var destinationDirArg = $"\"{updatedVersionFolder}\"";         
            var arguments = new List<string>() { newVersionSourceDirArg, destinationDirArg};

            // The updater is started without waiting for it to finish, and this process then shuts
            // itself down.
            Process.Start(new ProcessStartInfo()
            {
                FileName = updaterPath,
                Arguments = string.Join(" ", arguments),
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden
            });

            _logger.LogInformation("Shutdown the application to update it...");
            await ShutdownApplication();
        }
        catch (Exception e)
        {
            _logger.LogError($"Error occured while trying to install update. Error details: {e}");
            // Rethrown so that DownloadAndInstall logs it as well and still re-enables the timer.
            throw;
        }
    }

    // Apart from the install, so that WPF's assembly loads only when the app shuts down: the unpacking and
    // the version check run where there is no WPF (the tests on Linux).
    private static async Task ShutdownApplication()
    {
        // Shutdown is queued on the WPF dispatcher because the Application object belongs to the
        // UI thread; awaiting the operation returns once the queued shutdown has run.
        await System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
        {
            System.Windows.Application.Current.Shutdown();
        }));
    }

    /// <summary>
    /// Logs and ignores any error from the check or the download, so that installing a zip
    /// downloaded earlier can still go ahead.
    /// </summary>
    private async Task DownloadUpdateIfRequired(UpdateRules rules, bool isManualUpdate)
    {
        try
        {
            this._logger.LogInformation("Check for updates...");

            if (!IsUpdateDowloadRequired(rules, isManualUpdate))
            {
                return;
            }  

            await DownloadUpdate(rules.Latest);
        }
        catch (Exception e)
        {
            this._logger.LogError($"Error occured while trying to download update. Error details: {e}");
            return;
        }
    }

    /// <summary>
    /// Reports whether rules.json lists a newer version, without downloading anything; any error,
    /// such as an unreachable server, gives false.
    /// </summary>
    public async Task<bool> IsUpdateAvaible()
    {
        try
        {
            var updateRules = await GetUpdateRules();

            if (this._currentVersion >= updateRules.Latest)
            {
                this._logger.LogInformation($"Current version is {this._currentVersion}, latest avaible is {updateRules.Latest}. No updates avaible");
                return false;
            }

            this.IsUpdateAvaibleToDownload = true;
            return true;
        }
        catch (Exception e)
        {
            this._logger.LogError($"Error occurred while checking for updates: {e}");
            return false;
        }
    }

    /// <summary>
    /// Example: running 1.2, latest 1.3, versions maps 1.2 to "optional" and
    /// InstallOnlyRequiredUpdates is on; an automatic run returns false here, while a manual one
    /// goes on to the download checks.
    /// </summary>
    private  bool IsUpdateDowloadRequired(UpdateRules rules, bool isManualUpdate)
    {
        if (this._currentVersion >= rules.Latest)
        {
            this._logger.LogInformation($"Current version is {this._currentVersion}, latest avaible is {rules.Latest}. No update required");
            return false;
        }

        this.IsUpdateAvaibleToDownload = true;

        // A running version that is not in the versions map counts as required, and a listed
        // version counts as required only when its value is exactly "required".
        var isRequiredUpdate = rules.Versions.ContainsKey(_currentVersion) ? rules.Versions[_currentVersion] == "required" : true;

        if (this._settingsProvider.InstallOnlyRequiredUpdates && !isRequiredUpdate && !isManualUpdate)
        {
            this._logger.LogInformation($"Current version is {this._currentVersion}, latest avaible is {rules.Latest}. It is not required update, skip updating...");
            return false;
        }

        var downloadedUpdate = this.GetDownloadedUpdateFileName();
        if (downloadedUpdate != string.Empty && downloadedUpdate.Contains(rules.Latest.ToString()))
        {
            this._logger.LogInformation($"Current version is {this._currentVersion}, latest avaible is {rules.Latest} alredy downloaded. No update download required");
            return false;
        }
        else if (downloadedUpdate != string.Empty && !downloadedUpdate.Contains(rules.Latest.ToString()))
        {
            this._logger.LogInformation($"Found outdated version downloaded. Removing...");
            // The older zip is deleted so that GetDownloadedUpdateFileName, which takes the first
            // match, finds only the new one after the download.
            File.Delete(downloadedUpdate);
        }

        this._logger.LogInformation($"Current version is {this._currentVersion}, latest avaible is {rules.Latest}. Trying to update...");
        return true;
    }

    /// <summary>
    /// Returns the full path of a file in the updates folder whose path contains both the assembly
    /// name and ".zip", or an empty string, never null; Directory.GetFiles does not guarantee an
    /// order, so when there are several such zips, which one is picked is not fixed.
    /// </summary>
    private string GetDownloadedUpdateFileName()
    {
        if (!Directory.Exists(_updatesFolder))
        {
            this._logger.LogInformation("Updates not found");
            return string.Empty;
        }

        var filePaths = Directory.GetFiles(_updatesFolder);

        var updateFilePath = filePaths.FirstOrDefault(f => f.Contains(this._assemblyName) && f.Contains(".zip"));
        if (updateFilePath is null)
        {
            this._logger.LogInformation("Updates not found");
            return string.Empty;
        }

        return updateFilePath;
    }

    private  void UnzipDownloadedFile(string fileName)
    {
        this._logger.LogInformation($"Extracting file...");

        // Extraction overwrites existing files, so leftovers from an earlier unpack are replaced;
        // deleting the zip straight afterwards keeps the next run from unpacking it again.
        System.IO.Compression.ZipFile.ExtractToDirectory(fileName, this._updatesFolder, true);
        File.Delete(fileName);

        this._logger.LogInformation($"Extracted successfully");
    }

    /// <summary>
    /// Creates a new HttpClient for each call, using the 10-second timeout in _timeout; a
    /// non-success status throws from EnsureSuccessStatusCode, and callers catch that.
    /// </summary>
    private async Task<UpdateRules> GetUpdateRules()
    {
        using var httpClient = new HttpClient()
        {
            BaseAddress = new Uri(this._url),
            Timeout = TimeSpan.FromMilliseconds(_timeout)
        };
        this._logger.LogDebug($"get {this._url}rules.json");
        using var message = new HttpRequestMessage(HttpMethod.Get, this._url + "rules.json");
        var response = await httpClient.SendAsync(message);
        _logger.LogDebug($"StatusCode: {response.StatusCode}");
        response.EnsureSuccessStatusCode();
        if (!response.IsSuccessStatusCode)
        {
            this._logger.LogDebug("content: " + await response.Content.ReadAsStringAsync());
        }

        var rules = JsonConvert.DeserializeObject<UpdateRules>(
            await response.Content.ReadAsStringAsync()
        );

        return rules;
    }

    /// <summary>
    /// Downloads "&lt;assembly name&gt;-&lt;version&gt;.zip", for example "X-1.3.0.0.zip", and
    /// saves it under the same name, which IsUpdateDowloadRequired later matches against the
    /// version text.
    /// </summary>
    private async Task DownloadUpdate(Version version)
    {
        using var httpClient = new HttpClient()
        {
            BaseAddress = new Uri(this._url),
            Timeout = TimeSpan.FromMinutes(5)
        };
        this._logger.LogDebug($"get {this._url}{this._assemblyName}-{version}.zip");

        using var response = await httpClient.GetAsync($"{this._url}{this._assemblyName}-{version}.zip");
        this._logger.LogDebug($"status code: {response.StatusCode}");
        response.EnsureSuccessStatusCode();

        using Stream streamAsync = await response.Content.ReadAsStreamAsync();
        this._logger.LogDebug($"file size: {streamAsync.Length}");

        // CreateDirectory does nothing if the folder already exists, so first and later downloads
        // both work.
        Directory.CreateDirectory(this._updatesFolder);
        using var fileStream = File.Create(Path.Combine(this._updatesFolder, $"{this._assemblyName}-{version}.zip"));
        // File.Create truncates any existing file with the same name.
        streamAsync.CopyTo(fileStream);

        this._logger.LogInformation("Download completed");
    }
}
