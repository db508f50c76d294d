/*
 * Fluent mapping of AlbumDetailEntity onto table ZH_AlbumDetail.
 */
using System.Data.Entity.ModelConfiguration;
using System.ComponentModel.DataAnnotations.Schema;
using CALVADOR.Model.Entity;

namespace CALVADOR.Model.Mapping
{
    public class AlbumDetailMapping : EntityTypeConfiguration<AlbumDetailEntity>
    {
        public AlbumDetailMapping() 
        {
            HasKey(x => x.Id);
            // The database assigns Id on insert, and Entity Framework reads it back after saving.
            Property(x => x.Id).HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);
            Property(x => x.AlbumId);
            // Longer paths fail Entity Framework validation on save.
            Property(x => x.Path).HasMaxLength(50);
            ToTable("ZH_AlbumDetail");
        }
    }
}
