/*
 * Declares Id as the primary key of UnconfirmedFace, which, unlike Face, is keyed by Id rather
 * than InternalId.
 */
using Biometric.Core.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Biometric.Infrastructure.Sqlite.EntityTypeConfigurations;

public class UnconfirmedFaceConfiguration : IEntityTypeConfiguration<UnconfirmedFace>
{
    public void Configure(EntityTypeBuilder<UnconfirmedFace> builder)
    {
        builder.HasKey(e => e.Id);
    }
}
