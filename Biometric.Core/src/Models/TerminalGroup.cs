/*
 * A named group of terminals identified by Id and ExternalId, with active and deleted flags;
 * Terminals can be null, not only empty.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Biometric.Core.Models
{
    public class TerminalGroup
    {
        public int Id { get; set; }

        public string? Name { get; set; }

        public Guid ExternalId { get; set; }

        public bool IsActive { get; set; }

        public List<Terminal>? Terminals { get; set; } 

        public bool IsDeleted { get; set; }

        public override string ToString()
        {
            return $"{nameof(TerminalGroup)} {Name} ({Id}) ({ExternalId})";
        }
    }
}
