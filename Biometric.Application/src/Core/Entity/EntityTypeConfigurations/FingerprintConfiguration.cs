/*
 * EF Core mapping that only sets InternalId as the primary key of Fingerprint. Everything else
 * follows EF Core conventions.
 */
using Biometric.Application.Core.Entity.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Biometric.Application.Core.Entity.EntityTypeConfigurations;

public class FingerprintConfiguration : IEntityTypeConfiguration<Fingerprint>
{
    public void Configure(EntityTypeBuilder<Fingerprint> builder)
    {
        builder.HasKey(e => e.InternalId);
    }
}
