/*
 * Data record for an album with an Id, a path and a name, mapped by AlbumMapping.
 */
using CALVADOR.FrameWork;
using System.Data.Entity;

namespace CALVADOR.Model.Entity
{
    /// <summary>
    /// 相册
    /// </summary>
    public class AlbumEntity : BaseEntity
    {
        public int Id { get ; set; }

        /// <summary>
        /// 路径
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        public override void Excute()
        {
            // A null initializer leaves the existing schema untouched for this context type.
            Database.SetInitializer<Repository<AlbumEntity>>(null);
        }
    }
}
