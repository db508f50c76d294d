/*
 * Data record with an Id, an album Id and a path, mapped by AlbumDetailMapping.
 */
using CALVADOR.FrameWork;
using System.Data.Entity;

namespace CALVADOR.Model.Entity
{
    /// <summary>
    /// 相册
    /// </summary>
    public class AlbumDetailEntity : BaseEntity
    {
        public int Id { get ; set; }

        /// <summary>
        /// 相册Id
        /// </summary>
        public int AlbumId { get; set; }

        /// <summary>
        /// 路径
        /// </summary>
        public string Path { get; set; }

        public override void Excute()
        {
            // Passing null stops Entity Framework from creating or checking the database for this
            // context type.
            Database.SetInitializer<Repository<AlbumDetailEntity>>(null);
        }
    }
}
