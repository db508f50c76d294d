using CALVADOR.FrameWork;
using System;
using System.Data.Entity;

namespace CALVADOR.Model.Entity
{
    /// <summary>
    /// 产品 
    /// </summary>
    public class ProductEntity : BaseEntity
    {
        /// <summary>
        /// TypeId refers to a ProductTypeEntity by value only. No navigation property or relation
        /// is mapped for it.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// 分类 
        /// </summary>
        public int TypeId { get; set; }

        /// <summary>
        /// 名称 
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 图片 
        /// </summary>
        public string ShowPic { get; set; }

        /// <summary>
        /// 时间 
        /// </summary>
        public DateTime CreateTime { get; set; }

        /// <summary>
        /// 内容 
        /// </summary>
        public string Content { get; set; }

        public override void Excute()
        {
            // Initialization is off, so the Product table must already exist.
            Database.SetInitializer<Repository<ProductEntity>>(null);
        }
    }
}
