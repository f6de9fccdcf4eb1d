// Stand-in for the POS front host's plug-in API (Resto.Front.Api): the data types 006 reads.
using System;
using System.Collections.Generic;
using System.Globalization;
using Resto.Front.Api.Data.Common;

namespace Resto.Front.Api.Data.Common
{
    /// <summary>Anything the host keeps under an id.</summary>
    public interface IEntity
    {
        Guid Id { get; }
    }
}

namespace Resto.Front.Api.Data.Security
{
    public enum UserType
    {
        Employee,
    }

    public interface IUser : IEntity
    {
        string Name { get; }
        string Card { get; }
        string Code { get; }
        UserType Type { get; }
    }

    public interface IRole : IEntity
    {
        string Name { get; }
    }

    /// <summary>Licence modules. Only the value the front plug-in's attribute names is known; the host
    /// stand-in licenses none of them.</summary>
    public enum License
    {
        IntegrationFrontOfficeIdentificationSeventhSense,
        IntegrationFrontOfficeIdentificationUproxy,
        IntegrationFrontOfficeIdentificationBiometric = 36050118,
    }
}

namespace Resto.Front.Api.Data.Organization
{
    public interface IRestaurant
    {
        Guid DepartmentId { get; }
        string CrmId { get; }
        string CompanyName { get; }
    }

    public interface ITerminalsGroup : IEntity
    {
        string Name { get; }
    }

    public interface ITerminalSettings
    {
        CultureInfo Culture { get; }
    }
}

namespace Resto.Front.Api.Data.Settings
{
    /// <summary>One setting of a plug-in's settings page.</summary>
    public interface ISetting
    {
    }

    public class TextBox : ISetting
    {
        public string Value { get; set; }
    }

    public interface IPluginSettings
    {
        IList<ISetting> GetSettings();
    }
}
