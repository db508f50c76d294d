/*
 * Data record for a message holding an Id, IP text, creation time and content, with column limits
 * set in MessageMapping.
 */
using CALVADOR.FrameWork;
using System;
using System.Data.Entity;

namespace CALVADOR.Model.Entity
{
    public class MessageEntity : BaseEntity
    {
        public int Id { get; set; }

        /// <summary>
        /// IP
        /// </summary>
        public string IP { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreateTime { get; set; }

        /// <summary>
        /// 内容
        /// </summary>
        public string Content { get; set; }

        public override void Excute()
        {
            // Null disables database initialization, so Entity Framework never creates or drops
            // the database for this context.
            Database.SetInitializer<Repository<MessageEntity>>(null);
        }
    }
}
