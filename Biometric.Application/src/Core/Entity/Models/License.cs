/*
 * A license entry with a code, Total and Used counts, and the controllers attached to it. Id is
 * its only identifier and serves both as key and as the field that matches incoming copies.
 */
using System;
using System.Collections.Generic;

namespace Biometric.Application.Core.Entity.Models;

public class License : IEntity
{
    /// <summary>
    /// Inernal license entity
    /// </summary>
    public int Id {  get; set; }
    public LicenseModuleId LicenseCode { get; set; }
    public int Total { get; set; }
    public int Used { get; set; }
    public ICollection<Controller> Controllers { get; set; }

    /// <summary>
    /// Takes the incoming Controllers collection instance as it is. Id is not copied.
    /// </summary>
    public IEntity ApplyChanges(IEntity entity)
    {
        if (entity.GetType() != typeof(License)) throw new ArgumentException("Wrong entity type");
        var license = (License)entity;
        LicenseCode = license.LicenseCode;
        Total = license.Total;
        Used = license.Used;
        Controllers = license.Controllers;
        return this;
    }

    /// <summary>
    /// Controllers is compared by collection reference, so a separately loaded collection with the
    /// same controllers still reports a change.
    /// </summary>
    public bool HasChanges(IEntity entity)
    {
        if (entity.GetType() != typeof(License)) throw new ArgumentException("Wrong entity type");
        var license = (License)entity;
        return license.Id == Id
            && (license.LicenseCode != LicenseCode
                || license.Total != Total
                || license.Used != Used
                || license.Controllers != Controllers
                || license.Controllers?.Count != Controllers?.Count);

    }
}
