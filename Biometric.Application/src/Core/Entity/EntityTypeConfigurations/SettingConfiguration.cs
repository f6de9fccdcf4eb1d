/*
 * EF Core mapping that keys Setting on InternalId and caps the Name and Value columns at 256
 * characters. Id is stored as an ordinary column.
 */
using Biometric.Application.Core.Entity.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Biometric.Application.Core.Entity.EntityTypeConfigurations;

public class SettingConfiguration : IEntityTypeConfiguration<Setting>
{
    public void Configure(EntityTypeBuilder<Setting> builder)
    {
        builder.HasKey(x => x.InternalId);
        builder.Property(x => x.Name).HasMaxLength(256);
        builder.Property(x => x.Value).HasMaxLength(256);
    }
}
