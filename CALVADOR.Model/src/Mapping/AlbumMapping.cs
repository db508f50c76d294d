/*
 * Fluent mapping of AlbumEntity onto table ZH_Album, with an identity key and length limits on
 * both strings.
 */
using System.Data.Entity.ModelConfiguration;
using System.ComponentModel.DataAnnotations.Schema;
using CALVADOR.Model.Entity;

namespace CALVADOR.Model.Mapping
{
    public class AlbumMapping : EntityTypeConfiguration<AlbumEntity>
    {
        public AlbumMapping()
        {
            HasKey(x => x.Id);
            // Any Id set before insert is ignored, because the database supplies it.
            Property(x => x.Id).HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);
            Property(x => x.Path).HasMaxLength(100);
            Property(x => x.Name).HasMaxLength(50);
            ToTable("ZH_Album");
        }
    }
}
