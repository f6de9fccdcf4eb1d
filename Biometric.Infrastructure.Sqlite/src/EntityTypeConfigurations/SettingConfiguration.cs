/*
 * Keys Setting by InternalId and caps Name, Value and Source at 256 characters.
 */
using Biometric.Core.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Biometric.Infrastructure.Sqlite.EntityTypeConfigurations;

public class SettingConfiguration : IEntityTypeConfiguration<Setting>
{
    public void Configure(EntityTypeBuilder<Setting> builder)
    {
        builder.HasKey(x => x.InternalId);

        builder.Property(x => x.Name).HasMaxLength(256);
        builder.Property(x => x.Value).HasMaxLength(256);
        // Source is stored as its string form, which the 256-character cap below then bounds.
        builder.Property(x => x.Source).HasConversion<string>();
        builder.Property(x => x.Source).HasMaxLength(256);
    }
}
