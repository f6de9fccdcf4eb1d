using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Biometric.External.ExternalModels
{
    /// <summary>
    /// One shift of an employee as the POS server's attendance API sends and takes it (XML).
    /// </summary>
    [XmlRoot("attendance")]
    public class IikoAttendance
    {
        [XmlElement("id")]
        public string Id { get; set; }

        [XmlElement("employeeId")]
        public string EmployeeId { get; set; }

        [XmlElement("departmentId")]
        public string DepartmentId { get; set; }

        [XmlElement("dateFrom")]
        public DateTime DateFrom { get; set; }

        [XmlElement("dateTo")]
        public DateTime DateTo { get; set; }

        [XmlElement("comment")]
        public string Comment { get; set; }
    }

    /// <summary>
    /// The shifts of one employee (attendance/byEmployee).
    /// </summary>
    [XmlRoot("attendances")]
    public class Attendances
    {
        [XmlElement("attendance")]
        public List<IikoAttendance> Attendance { get; set; } = new List<IikoAttendance>();
    }

    /// <summary>
    /// The same answer as Attendances, read under the name the front plug-in uses.
    /// </summary>
    [XmlRoot("attendances")]
    public class IikoAttendanceList
    {
        [XmlElement("attendance")]
        public List<IikoAttendance> Items { get; set; } = new List<IikoAttendance>();
    }
}
