using System;
using CALVADOR.FrameWork;
using System.Data.Entity;

namespace CALVADOR.Model.Entity
{
    /// <summary>
    /// 新闻公告
    /// </summary>
    public class NewEntity : BaseEntity
    {
        /// <summary>
        /// The database fills Id on insert. Title, ShowPic and Content have length limits set in
        /// NewMapping.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// 标题
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 显示图片
        /// </summary>
        public string ShowPic { get; set; }

        /// <summary>
        /// 类型
        /// </summary>
        public int TypeId { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreateTime { get; set; }

        /// <summary>
        /// 内容
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// 置顶
        /// </summary>
        public bool IsTop { get; set; }

        /// <summary>
        /// 样式Id
        /// </summary>
        public int StyleId { get; set; }

        public override void Excute()
        {
            // With no initializer, the ZH_New table has to exist already, because nothing here
            // creates it.
            Database.SetInitializer<Repository<NewEntity>>(null);
        }
    }
}
