/*
 * Maps the TerminalGroupSetting entity for Entity Framework Core. Id becomes the primary key, and
 * the Name and Value columns are limited to 256 characters each.
 */
using Biometric.Core.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Biometric.Infrastructure.Sqlite.EntityTypeConfigurations
{

    public class TerminalGroupSettingConfiguration : IEntityTypeConfiguration<TerminalGroupSetting>
    {
        public void Configure(EntityTypeBuilder<TerminalGroupSetting> builder)
        {
            builder
                .HasKey(s => s.Id);

            builder.Property(s => s.Name)
                .HasMaxLength(256);

            builder.Property(s => s.Value)
                .HasMaxLength(256);
        }
    }
}
