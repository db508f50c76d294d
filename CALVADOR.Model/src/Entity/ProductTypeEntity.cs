/*
 * Node of a product type tree: a null ParentId marks a root, Parent points to the node above and
 * Childs to those below, all wired as one self-referencing relation in ProductTypeMapping.
 */
using System.Collections.Generic;
using CALVADOR.FrameWork;
using System.Data.Entity;

namespace CALVADOR.Model.Entity
{
    /// <summary>
    /// 产品类类型
    /// </summary>
    public class ProductTypeEntity : BaseEntity
    {
        public int Id { get; set; }

        /// <summary>
        /// 父结点
        /// </summary>
        public int? ParentId { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 父结点
        /// </summary>
        public virtual ProductTypeEntity Parent { get; set; }

        /// <summary>
        /// 子集
        /// </summary>
        public virtual ICollection<ProductTypeEntity> Childs { get; set; }

        public override void Excute()
        {
            // With a null initializer, Entity Framework leaves this context's database as it is.
            Database.SetInitializer<Repository<ProductTypeEntity>>(null);
        }
    }
}
