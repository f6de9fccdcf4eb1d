/*
 * License pool of Total slots whose holders are matched by controller ExternalId; Take and Free
 * recompute Used from the holder count rather than counting it up or down.
 */
using Biometric.Core.Enums;
using Biometric.Core.Exceptions;

namespace Biometric.Core.Models;

public class License
{
    public int Id { get; set; }

    public LicenseModuleId LicenseCode { get; set; }

    public int Total { get; set; }

    public int Used { get; set; }

    public ICollection<Controller> Controllers { get; set; } = [];

    public void Take(Controller controller)
    {
        if (controller is null)
            throw new ArgumentNullException(nameof(controller));

        // A controller that already holds a slot returns before the capacity check, so taking
        // again never fails on a full license.
        if (Controllers.Any(c => c.ExternalId == controller.ExternalId))
            return;

        if (Total <= Used)
            throw new LicenseException("Failed to take license: no avaible slots");

        Controllers.Add(controller);
        Used = Controllers.Count;
    }

    public void Free(Controller controller)
    {
        if (controller is null)
            throw new ArgumentNullException(nameof(controller));

        Controller? removeController = Controllers.FirstOrDefault(c => c.ExternalId == controller.ExternalId);

        // Freeing a controller that holds no slot is an error, unlike Take, which ignores repeats.
        if (removeController is null)
            throw new LicenseException($"Controller {controller} does not have any taken license");

        Controllers.Remove(removeController);
        Used = Controllers.Count;
    }

    public override string ToString()
    {
        return $"{LicenseCode} Total: {Total}, Used: {Used}";
    }
}
