/*
 * Converts between API client models and local entity models in both directions. Each
 * single-object Map builds a new object field by field, and each list overload loops over that
 * method, so a null list throws on the foreach. Related entities (roles, access rights, licenses)
 * are not created here. The caller passes already-loaded collections and the mapper picks matches
 * by Id, so referenced ids missing from those collections are omitted without error. Reverse
 * mappings copy fewer fields than forward ones. The class holds no state.
 */
using Biometric.ApiClient.Models;
using Biometric.ApiClient.Models.Acl;
using Biometric.ApiClient.Models.DeviceLicense;
using Biometric.ApiClient.Models.OrgStructure;
using Biometric.Core.Enums;
using Biometric.Core.Models;
using Entity = Biometric.Core;
using System.Collections.Generic;
using System.Linq;

namespace Biometric.Application.Core.Mapping;

public sealed class Mapper
{
    /// <summary>
    /// The API id goes to ExternalId, not Id. Roles are filtered from the supplied collection by
    /// id. For example, model.Roles [2,5] against roles with Ids 1,2,3 yields only role 2, and 5 is
    /// dropped.
    /// </summary>
    public Employee Map(EmployeeModel model, IEnumerable<Role> roles)
    {
        return new Employee
        {
            ExternalId = model.Id,
            Card = model.Card,
            Pincode = model.Pincode,
            Name = model.Name,
            BaseRole = model.BaseRole,
            Roles = roles.Where(r => model.Roles.Contains(r.Id)).ToList(),
            IsDeleted = model.IsDeleted,
            Uuid = model.Uuid
        };
    }

    /// <summary>
    /// The same roles collection is reused for every employee, so the resulting employees share the
    /// same Role object references.
    /// </summary>
    public List<Employee> Map(List<EmployeeModel> model, IEnumerable<Role> roles)
    {
        var employees = new List<Employee>();

        foreach (var employee in model)
        {
            employees.Add(Map(employee, roles));
        }

        return employees;
    }

    /// <summary>
    /// Unlike Employee, the API Id is copied straight into Id. The owner's API id goes to
    /// EmployeeExternalId.
    /// </summary>
    public Face Map(FaceModel model)
    {
        return new Face
        {
            Id = model.Id,
            FaceImg = model.FaceImg,
            FaceModelData = model.Face,
            IsDeleted = model.IsDeleted,
            EmployeeExternalId = model.EmployeeId,
            Created = model.Created
        };
    }

    public List<Face> Map(List<FaceModel> model)
    {
        var faces = new List<Face>();

        foreach (var face in model)
        {
            faces.Add(Map(face));
        }

        return faces;
    }

    /// <summary>
    /// Created is not copied back, so the API model keeps its default for that field.
    /// </summary>
    public FaceModel Map(Face model)
    {
        return new FaceModel
        {
            Id = model.Id,
            FaceImg = model.FaceImg,
            Face = model.FaceModelData,
            IsDeleted = model.IsDeleted,
            EmployeeId = model.EmployeeExternalId
        };
    }

    public List<FaceModel> Map(List<Face> model)
    {
        var faces = new List<FaceModel>();

        foreach (var face in model)
        {
            faces.Add(Map(face));
        }

        return faces;
    }

    /// <summary>
    /// As with Face, Id is copied directly and the owning employee is kept by its external id.
    /// </summary>
    public Entity.Models.Fingerprint Map(FingerprintModel model)
    {
        return new Entity.Models.Fingerprint
        {
            Id = model.Id,
            FingerprintData = model.Fingerprint,
            Number = model.Number,
            IsDeleted = model.IsDeleted,
            EmployeeExternalId = model.EmployeeId
        };
    }

    public List<Entity.Models.Fingerprint> Map(List<FingerprintModel> model)
    {
        var fingerprints = new List<Entity.Models.Fingerprint>();

        foreach (var fingerprint in model)
        {
            fingerprints.Add(Map(fingerprint));
        }

        return fingerprints;
    }

    public FingerprintModel Map(Entity.Models.Fingerprint model)
    {
        return new FingerprintModel
        {
            Id = model.Id,
            Fingerprint = model.FingerprintData,
            Number = model.Number,
            IsDeleted = model.IsDeleted,
            EmployeeId = model.EmployeeExternalId
        };
    }

    public List<FingerprintModel> Map(List<Entity.Models.Fingerprint> model)
    {
        var fingerprints = new List<FingerprintModel>();

        foreach (var fingerprint in model)
        {
            fingerprints.Add(Map(fingerprint));
        }

        return fingerprints;
    }

    /// <summary>
    /// Id is copied directly. AccessRights uses the same by-id filter as Employee roles, so unknown
    /// ids are omitted.
    /// </summary>
    public Entity.Models.Role Map(RoleModel model, IEnumerable<AccessRight> accessRights)
    {
        var mode = new Entity.Models.Role
        {
            Id = model.Id,
            Name = model.Name,
            AccessRights = accessRights.Where(r => model.AccessRights.Contains(r.Id)).ToList(),
            MaxAttendanceDuration = model.MaxAttendanceDuration,
            Uuid = model.Uuid
        };

        return mode;
    }

    /// <summary>
    /// The same accessRights collection is shared across all mapped roles.
    /// </summary>
    public List<Entity.Models.Role> Map(List<RoleModel> model, IEnumerable<AccessRight> accessRights)
    {
        var roles = new List<Entity.Models.Role>();

        foreach (var role in model)
        {
            roles.Add(Map(role, accessRights));
        }

        return roles;
    }

    /// <summary>
    /// The API Id becomes ExternalId, and ConnectionProperties is stored as Settings. License is
    /// the first supplied license whose Id equals model.License. For example, model.License 7 with
    /// no license of Id 7 leaves License null.
    /// </summary>
    public Entity.Models.Controller Map(ControllerModel model, IEnumerable<Entity.Models.License> licenses)
    {
        var controller = new Entity.Models.Controller
        {
            ExternalId = model.Id,
            ControllerModel = model.Model,
            WorkingMode = model.WorkingMode,
            Settings = model.ConnectionProperties,
            Title = model.Title,
            License = licenses.FirstOrDefault(l => l.Id == model.License)
        };

        return controller;
    }

    public List<Entity.Models.Controller> Map(IEnumerable<ControllerModel> model, IEnumerable<Entity.Models.License> licenses)
    {
        var controllers = new List<Entity.Models.Controller>();

        foreach (var controller in model)
        {
            controllers.Add(Map(controller, licenses));
        }

        return controllers;
    }

    /// <summary>
    /// License is not mapped back, so the API model's license field keeps its default.
    /// </summary>
    public ControllerModel Map(Entity.Models.Controller model)
    {
        var controller = new ControllerModel
        {
            Id = model.ExternalId,
            Model = model.ControllerModel,
            WorkingMode = model.WorkingMode,
            ConnectionProperties = model.Settings,
            Title = model.Title
        };

        return controller;
    }

    public Setting Map(SettingModel settingModel)
    {
        var setting = new Setting
        {
            Id = settingModel.Id,
            Name = settingModel.Name,
            Value = settingModel.Value
        };

        return setting;
    }

    public SettingModel Map(Setting setting)
    {
        var settingModel = new SettingModel
        {
            Id = setting.Id,
            Name = setting.Name,
            Value = setting.Value
        };

        return settingModel;
    }

    public List<Setting> Map(List<SettingModel> model)
    {
        var settings = new List<Setting>();

        foreach (var settingModel in model)
        {
            settings.Add(Map(settingModel));
        }

        return settings;
    }

    /// <summary>
    /// The integer LicenseCode is cast to LicenseModuleId without validation, so values with no
    /// named member pass through unchanged. Reserved is stored as Used.
    /// </summary>
    public Entity.Models.License Map(DeviceLicenseModel licenseModel)
    {
        return new Entity.Models.License
        {
            Id = licenseModel.Id,
            LicenseCode = (LicenseModuleId)licenseModel.LicenseCode,
            Total = licenseModel.Total,
            Used = licenseModel.Reserved
        };
    }

    public List<Entity.Models.License> Map(IEnumerable<DeviceLicenseModel> model)
    {
        var deviceLicenses = new List<Entity.Models.License>();

        foreach (var deviceLicenseModel in model)
        {
            deviceLicenses.Add(Map(deviceLicenseModel));
        }

        return deviceLicenses;
    }

    /// <summary>
    /// Employee must be loaded, because it is dereferenced and a null Employee throws. Role may be
    /// null and then maps to a null Role id. The employee's ExternalId is sent, not its local key.
    /// </summary>
    public AttendanceModel Map(Entity.Models.Attendance attendanceModel)
    {
        return new AttendanceModel
        {
            Id = attendanceModel.Id,
            Employee = attendanceModel.Employee.ExternalId,
            Role = attendanceModel.Role?.Id,
            Opened = attendanceModel.OpenTime,
            Closed = attendanceModel.CloseTime,
            Pmid = attendanceModel.Pmid
        };
    }

    public List<AttendanceModel> Map(IEnumerable<Entity.Models.Attendance> model)
    {
        var attendanceModels = new List<AttendanceModel>();

        foreach (var attendanceModel in model)
        {
            attendanceModels.Add(Map(attendanceModel));
        }

        return attendanceModels;
    }

    /// <summary>
    /// Only Id, Mode and Description are copied.
    /// </summary>
    public Entity.Models.AccessRight Map(AccessRightModel model)
    {
        return new Entity.Models.AccessRight
        {
            Id = model.Id,
            Mode = model.Mode,
            Description = model.Description,
        };
    }

    public List<Entity.Models.AccessRight> Map(List<AccessRightModel> model)
    {
        var accessRights = new List<Entity.Models.AccessRight>();

        foreach (var accessRightModel in model)
        {
            accessRights.Add(Map(accessRightModel));
        }

        return accessRights;
    }
}
