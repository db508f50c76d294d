/*
 * Fluent mapping of NewEntity onto table ZH_New, with an identity key, length caps on the three
 * strings and default columns for the rest.
 */
using System.Data.Entity.ModelConfiguration;
using CALVADOR.Model.Entity;
using System.ComponentModel.DataAnnotations.Schema;

namespace CALVADOR.Model.Mapping
{
    public class NewMapping : EntityTypeConfiguration<NewEntity>
    {
        public NewMapping()
        {
            HasKey(x => x.Id);
            Property(x => x.Id).HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);
            Property(x => x.Title).HasMaxLength(100);
            Property(x => x.ShowPic).HasMaxLength(100);
            Property(x => x.TypeId);
            Property(x => x.CreateTime);
            // Content is capped at 4000 characters, and Entity Framework validation rejects longer
            // text on save.
            Property(x => x.Content).HasMaxLength(4000);
            Property(x => x.IsTop);
            Property(x => x.StyleId);
            ToTable("ZH_New");
        }
    }
}
