/*
 * Fluent mapping of ProductEntity onto table Product, with a database-generated key and length
 * caps on Title, ShowPic and Content.
 */
using System.Data.Entity.ModelConfiguration;
using CALVADOR.Model.Entity;
using System.ComponentModel.DataAnnotations.Schema;

namespace CALVADOR.Model.Mapping
{
    public class ProductMapping : EntityTypeConfiguration<ProductEntity>
    { 
        public ProductMapping() 
        {
            HasKey(x => x.Id);
            Property(x => x.Id).HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);
            // TypeId is a plain int column here, and this mapping configures no relation to
            // ProductType.
            Property(x => x.TypeId);
            Property(x => x.Title).HasMaxLength(100);
            Property(x => x.ShowPic).HasMaxLength(100);
            Property(x => x.CreateTime);
            Property(x => x.Content).HasMaxLength(4000);
            ToTable("Product");
        }
    }
}
