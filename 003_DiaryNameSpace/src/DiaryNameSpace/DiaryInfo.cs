using System;

namespace DiaryNameSpace
{
    /// <summary>
    /// 日记分类，与Diary.Classes对应
    /// </summary>
    public enum category
    {
        /// <summary>
        /// Declaration order fixes the values, from life 0 to others 5. Inserting a value shifts
        /// every value after it.
        /// </summary>
        life,
        Essay,
        Anime,
        Homework,
        UnClassfied,
        others
    }

    /// <summary>
    /// 日记列表中显示的一本日记的信息
    /// </summary>
    public class DiaryInfo
    {
        /// <summary>
        /// Plain data: setting a property raises no change notification, so bound views do not
        /// refresh on their own.
        /// </summary>
        public string Author { get; set; }
        public string DiaryName { get; set; }
        public string Size { get; set; }
        public string Face { get; set; }
        public string Authority { get; set; }
        public string IdName { get; set; }
        public string Directory { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime ModifyTime { get; set; }
        public int Rank { get; set; }
        public int Count { get; set; }
        public category Sort { get; set; }
        /// <summary>
        /// 当前用户可以修改日记内容
        /// </summary>
        public bool IsLock { get; set; }
        /// <summary>
        /// 当前用户可以修改日记信息和删除日记
        /// </summary>
        public bool Modity { get; set; }
    }
}
