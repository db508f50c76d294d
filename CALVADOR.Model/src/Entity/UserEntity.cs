/*
 * Data record for a user account with a name, password text and creation time, whose column sizes
 * come from UserMapping.
 */
using System;
using CALVADOR.FrameWork;
using System.Data.Entity;

namespace CALVADOR.Model.Entity
{
    /// <summary>
    /// 用户
    /// </summary>
    public class UserEntity : BaseEntity
    {
        public int Id { get; set; }

        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        public string PassWord { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreateTime { get; set; }

        public override void Excute()
        {
            // Null turns off Entity Framework database initialization for Repository<UserEntity>,
            // so the schema must already exist.
            Database.SetInitializer<Repository<UserEntity>>(null);
        }
    }
}
