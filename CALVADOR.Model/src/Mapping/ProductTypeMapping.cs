/*
 * Fluent mapping of ProductTypeEntity onto table ProductType, including the self-referencing
 * parent and child relation.
 */
using System.Data.Entity.ModelConfiguration;
using CALVADOR.Model.Entity;
using System.ComponentModel.DataAnnotations.Schema;

namespace CALVADOR.Model.Mapping
{
    public class ProductTypeMapping : EntityTypeConfiguration<ProductTypeEntity>
    { 
        public ProductTypeMapping() 
        {
            HasKey(x => x.Id);
            Property(x => x.Id).HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);
            Property(x => x.ParentId);
            Property(x => x.Name).HasMaxLength(50);

            // The parent is optional and keyed by ParentId, so a null ParentId means a root node.
            // Cascade delete removes a node's children when the node is deleted, and their
            // children in turn.
            this.HasOptional(x => x.Parent)
                .WithMany(x => x.Childs)
                .HasForeignKey(x => x.ParentId)
                .WillCascadeOnDelete(true);
            ToTable("ProductType");
        }
    }
}
