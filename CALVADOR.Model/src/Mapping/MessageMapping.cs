/*
 * Fluent mapping of MessageEntity onto table ZH_Message with a database-generated key.
 */
using System.Data.Entity.ModelConfiguration;
using CALVADOR.Model.Entity;
using System.ComponentModel.DataAnnotations.Schema;

namespace CALVADOR.Model.Mapping
{
    public class MessageMapping : EntityTypeConfiguration<MessageEntity>
    {
        public MessageMapping() 
        {
            HasKey(x => x.Id);
            Property(x => x.Id).HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);
            Property(x => x.IP).HasMaxLength(20);
            Property(x => x.CreateTime);
            // Content is capped at 600 characters, and longer text fails Entity Framework
            // validation on save.
            Property(x => x.Content).HasMaxLength(600);
            ToTable("ZH_Message");
        }
    }
}
