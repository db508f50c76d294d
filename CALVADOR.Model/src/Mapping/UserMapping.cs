/*
 * Fluent mapping of UserEntity onto table ZH_User with a database-generated key.
 */
using System.Data.Entity.ModelConfiguration;
using CALVADOR.Model.Entity;
using System.ComponentModel.DataAnnotations.Schema;

namespace CALVADOR.Model.Mapping
{
    public class UserMapping : EntityTypeConfiguration<UserEntity>
    {
        public UserMapping() 
        {
            HasKey(x => x.Id);
            Property(x => x.Id).HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);
            Property(x => x.UserName).HasMaxLength(50);
            // PassWord holds at most 32 characters, and Entity Framework validation fails on save
            // for anything longer.
            Property(x => x.PassWord).HasMaxLength(32);
            Property(x => x.CreateTime);
            ToTable("ZH_User");
        }
    }
}
