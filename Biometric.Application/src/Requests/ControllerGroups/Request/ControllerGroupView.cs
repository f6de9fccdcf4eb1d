/*
 * Display model of a controller group; ToString returns Name, so a null name yields null.
 */
namespace Biometric.Application.Requests.ControllerGroups.Request
{
    public class ControllerGroupView
    {
        public int Id { get; set; }
        public string? Name { get; set; }
        public bool IsDeleted { get; set; }

        public override string ToString() => Name;
    }
}
