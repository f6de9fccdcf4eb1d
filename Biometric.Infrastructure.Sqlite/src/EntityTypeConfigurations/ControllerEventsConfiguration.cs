/*
 * Keys ControllerEvent rows by Id and stores ActionType and Status as strings rather than numbers.
 */
using Biometric.Core.Enums;
using Biometric.Core.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Biometric.Infrastructure.Sqlite.EntityTypeConfigurations;

public class ControllerEventsConfiguration : IEntityTypeConfiguration<ControllerEvent>
{
    public void Configure(EntityTypeBuilder<ControllerEvent> builder)
    {
        builder.HasKey(e => e.Id);
        // Values are saved by name, so renaming a member stops it matching rows already stored.
        builder.Property(e => e.ActionType).HasConversion<string>();
        builder.Property(e => e.Status).HasConversion<string>();
    }
}
