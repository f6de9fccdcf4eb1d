/*
 * Organization record. Name, Uuid and NetworkName start as empty strings, while ExtId has no
 * initializer and is null until set.
 */
namespace Biometric.Core.Models;

public class Organization
{
    public int Id { get; set; }
    public string ExtId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Uuid { get; set; } = string.Empty;
    public string NetworkName { get; set; } = string.Empty;
    public bool IsActive { get; set; }
    public string? Code { get; set; }
    public string? TimeZone { get; set; }
    public int NetworkId { get; set; }
    public int? UserId { get; set; }

    public override string ToString()
    {
        // ExtId, Code, TimeZone, IsActive and UserId are left out of this text.
        return $"Name: {Name}, Id: {Id}, Uuid: {Uuid}, Network name: {NetworkName}, Network id: {NetworkId}";
    }
}
