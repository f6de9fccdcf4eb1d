/*
 * Maps the AccessRight entity for Entity Framework Core by declaring its Id property as the
 * primary key.
 */
using Biometric.Core.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Biometric.Infrastructure.Sqlite.EntityTypeConfigurations;

public class AccessRightConfiguration : IEntityTypeConfiguration<AccessRight>
{
    public void Configure(EntityTypeBuilder<AccessRight> builder)
    {
        builder.HasKey(e => e.Id);
    }
}
