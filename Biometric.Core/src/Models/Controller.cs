/*
 * Controller device record whose enabled state and license slot change together through Start and
 * Stop, while the license tracks which controllers hold its slots.
 */
using Biometric.Core.Enums;

namespace Biometric.Core.Models;

public class Controller
{
    public int InternalId { get; set; }

    public int ExternalId { get; set; }

    public string? Title { get; set; }

    public string Settings { get; set; } = null!;

    public ControllerModelEnum ControllerModel { get; set; }

    public WorkingMode WorkingMode { get; set; }

    public License? License { get; set; }

    public ControllerGroup? ControllerGroup { get; set; }

    public bool IsEnabled { get; set; }

    public bool IsDeleted { get; set; }

    public void Start(License? license)
    {
        IsEnabled = true;

        if (license is null)
            return;

        // Take runs before License is assigned, so if it throws LicenseException on a full
        // license, License stays as it was.
        license.Take(this);
        License = license;
    }

    public License? Stop(bool isExitStop = false)
    {
        // The license is released first, and Free throws if this controller is not among its
        // holders. With isExitStop true, IsEnabled is left as it was. The detached license, or
        // null, is returned for reuse.
        if (License is not null)
            License.Free(this);

        if (!isExitStop)
            IsEnabled = false;

        License? license = License;
        License = null;
        return license;
    }

    public void SetControllerGroup(ControllerGroup? controllerGroup)
    {
        ControllerGroup = controllerGroup;
    }

    public override string ToString() => $"{Title} ({InternalId}:{ExternalId})";
}
