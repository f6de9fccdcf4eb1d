/*
 * A terminal record that belongs to at most one TerminalGroup and carries an IsDeleted flag.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Biometric.Core.Models
{
    public class Terminal
    {
        public int Id { get; set; }

        public string? Address { get; set; }

        public int Port { get; set; }

        public bool IsMain { get; set; }

        public Guid ExternalId { get; set; }

        public bool IsDeleted { get; set; }

        public TerminalGroup? TerminalGroup { get; set; }

        public override string ToString()
        {
            // Prints the type name, Address:Port, Id and ExternalId; a null Address leaves nothing
            // before the colon.
            return $"{nameof(Terminal)} {Address}:{Port} ({Id}) ({ExternalId})";
        }
    }
}
