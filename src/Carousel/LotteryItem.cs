/*
 * Holds one lottery entry: an Id used to match winners, a display name and an image path. HasImage
 * is true only when the path is non-empty and the resolved file exists.
 */
using App.Text;

namespace Carousel
{
    /// <summary>
    /// 抽奖项数据（图片 + 名称）
    /// </summary>
    public class LotteryItem
    {
        private int id;
        public int Id { get => id; set => id = value; }

        private string name = StringTable.StringAt4();
        public string Name { get => name; set => name = value; }

        private string imagePath = StringTable.StringAt4();
        public string ImagePath { get => imagePath; set => imagePath = value; }

        /// <summary>
        /// 是否有图片
        /// </summary>
        public bool HasImage => !string.IsNullOrEmpty(ImagePath) && System.IO.File.Exists(PathResolver.ResolvePath(ImagePath));
    }
}
