using System;

namespace DiaryNameSpace
{
    /// <summary>
    /// 日历中的一天：日期标签、当天的日记数和预览图
    /// </summary>
    public class DiaryIntro
    {
        /// <summary>
        /// The label and the full date are stored as given and are not checked against each other.
        /// </summary>
        public DiaryIntro(int diaryCount, string date, string previewImage, DateTime ymdDate)
        {
            DiaryCount = diaryCount;
            Date = date;
            PreviewImage = previewImage;
            YMDDate = ymdDate;
        }

        /// <summary>
        /// A day with no diaries: count 0 and no preview image, so HasDiary is false.
        /// </summary>
        public DiaryIntro(string date, DateTime ymdDate)
            : this(0, date, null, ymdDate)
        {
        }

        /// <summary>
        /// 日期标签，如"01"
        /// </summary>
        public string Date { get; private set; }

        public DateTime YMDDate { get; private set; }

        public int DiaryCount { get; private set; }

        public string PreviewImage { get; private set; }

        public bool HasDiary
        {
            get { return DiaryCount > 0; }
        }
    }
}
