using Biometric.Core.Enums;
using Biometric.Core.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Biometric.Infrastructure.Sqlite.EntityTypeConfigurations;

/// <summary>
/// Attendance rows are keyed by InternalId, not by any external identifier.
/// </summary>
public class AttendanceConfiguration : IEntityTypeConfiguration<Attendance>
{
    public void Configure(EntityTypeBuilder<Attendance> builder)
    {
        // Primary key
        builder.HasKey(e => e.InternalId);

        // Stored as the enum name, so renaming a member breaks existing rows. Unset rows default
        // to Unknown.
        builder.Property(e => e.CloseReason)
            .HasDefaultValue(AttendanceCloseReason.Unknown)
            .HasConversion<string>(); // Ensures that the string representation is stored
    }
}
