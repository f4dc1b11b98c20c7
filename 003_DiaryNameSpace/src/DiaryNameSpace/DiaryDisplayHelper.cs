/*
 * Turns the current user's diaries, fetched through the UsersManager singleton, into view models
 * for display: one DiaryIntro per day of a month for a calendar, and DiaryInfo lists sorted by
 * creation time, either unfiltered or filtered by year, rank or class. Each list method walks the
 * user's diaries once and puts each converted item in place by a linear search, which builds the
 * order as an insertion sort. The diary currently open in the editor, held in
 * GobalVariable.EditingDiary, is special-cased so its preview comes from
 * MainWindow.EditingPreviewName instead of its stored image. GetSameDiary maps a DiaryInfo back to
 * its Diary by day, name and directory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Management;

namespace DiaryNameSpace
{
    public class DiaryDisplayHelper
    {
        /// <summary>
        /// Returns exactly DaysInMonth entries for the month of Date; only its Year and Month are
        /// used. In a leap-year February this gives 29 entries labelled "01" through "29".
        /// </summary>
        public static List<DiaryIntro> getDyaryIntroList(DateTime Date)
        {
            User user = UsersManager.GetInstance().GetCurrentUser();
            int days = DateTime.DaysInMonth(Date.Year, Date.Month);
            List<DiaryIntro> ret = new List<DiaryIntro>(days);
            for (int i = 0; i < days; i++)
            {
                // Each day is queried separately, so a 31-day month makes 31 calls to
                // GetDiarysByDay.
                List<Management.Diary> list = user.GetDiarysByDay(new DateTime(Date.Year, Date.Month, i + 1));
                DiaryIntro intro;
                if (list.Count != 0)
                {
                    // The preview comes from the most recently revised diary of the day; because
                    // the comparison is strict, on equal lastRevisedTime the earlier item in the
                    // list wins.
                    Management.Diary latest = list[0];
                    foreach (Management.Diary item in list)
                    {
                        if (item.lastRevisedTime > latest.lastRevisedTime)
                            latest = item;
                    }
                    // When that diary is the one open in the editor, the editor's preview path is
                    // used instead of the diary's stored preview image.
                    if (latest == GobalVariable.EditingDiary)
                        intro = new DiaryIntro(list.Count, (i + 1).ToString("D2"),
                        MainWindow.EditingPreviewName, new DateTime(Date.Year, Date.Month, i + 1));
                    else
                        intro = new DiaryIntro(list.Count, (i + 1).ToString("D2"),
                        latest.GetDiaryPreviewImage(), new DateTime(Date.Year, Date.Month, i + 1));
                }
                else
                {
                    // Days without diaries use the shorter constructor, which takes no count and
                    // no preview.
                    intro = new DiaryIntro((i + 1).ToString("D2"), new DateTime(Date.Year, Date.Month, i + 1));
                }
                ret.Add(intro);
            }
            return ret;
        }

        /// <summary>
        /// Oldest first: each diary is inserted before the first entry whose CreateTime is equal or
        /// later, so equal times put the later source item first. Example: times 3, 1, 2 give [3],
        /// then [1, 3], then [1, 2, 3].
        /// </summary>
        public static List<DiaryInfo> GetDiarysByOld()
        {
            List<Diary> list = UsersManager.GetInstance().GetCurrentUser().getDialys();
            int count = list.Count;
            List<DiaryInfo> ret = new List<DiaryInfo>();
            for (int i = 0; i < count; i++)
            {
                int index = 0;
                for (; index < ret.Count; index++)
                {
                    if (list[i].createTime <= ret[index].CreateTime)
                        break;
                }
                ret.Insert(index, AdpterDiary(list[i]));
            }
            return ret;
        }
        /// <summary>
        /// Newest first: each diary is inserted before the first entry with an equal or earlier
        /// CreateTime. Example: times 1, 3, 2 give [1], then [3, 1], then [3, 2, 1].
        /// </summary>
        public static List<DiaryInfo> GetDiarysByLastest()
        {
            List<Diary> list = UsersManager.GetInstance().GetCurrentUser().getDialys();
            int count = list.Count;
            List<DiaryInfo> ret = new List<DiaryInfo>();
            for (int i = 0; i < count; i++)
            {
                int index = 0;
                for (; index < ret.Count; index++)
                {
                    if (list[i].createTime >= ret[index].CreateTime)
                        break;
                }
                ret.Insert(index, AdpterDiary(list[i]));
            }
            return ret;
        }
        /// <summary>
        /// Same newest-first ordering as GetDiarysByLastest, keeping only diaries created in the
        /// given calendar year.
        /// </summary>
        public static List<DiaryInfo> GetDiarysByYear(int year)
        {
            List<Diary> list = UsersManager.GetInstance().GetCurrentUser().getDialys();
            int count = list.Count;
            List<DiaryInfo> ret = new List<DiaryInfo>();
            for (int i = 0; i < count; i++)
            {
                if (list[i].createTime.Year != year)
                    continue;
                int index = 0;
                for (; index < ret.Count; index++)
                {
                    if (list[i].createTime >= ret[index].CreateTime)
                        break;
                }
                ret.Insert(index, AdpterDiary(list[i]));
            }
            return ret;
        }
        /// <summary>
        /// Same newest-first ordering, keeping only diaries whose Rank equals rank exactly.
        /// </summary>
        public static List<DiaryInfo> GetDiarysByRank(int rank)
        {
            List<Diary> list = UsersManager.GetInstance().GetCurrentUser().getDialys();
            int count = list.Count;
            List<DiaryInfo> ret = new List<DiaryInfo>();
            for (int i = 0; i < count; i++)
            {
                if (list[i].Rank != rank)
                    continue;
                int index = 0;
                for (; index < ret.Count; index++)
                {
                    if (list[i].createTime >= ret[index].CreateTime)
                        break;
                }
                ret.Insert(index, AdpterDiary(list[i]));
            }
            return ret;
        }
        public static List<DiaryInfo> GetDiarysByClass(string className)
        {
            List<Diary> list = UsersManager.GetInstance().GetCurrentUser().getDialys();
            int count = list.Count;
            List<DiaryInfo> ret = new List<DiaryInfo>();
            for (int i = 0; i < count; i++)
            {
                // The class name is converted to its integer type code again for every diary and
                // compared with that diary's type.
                if (list[i].type != Management.Diary.GetClassInt(className))
                    continue;
                int index = 0;
                for (; index < ret.Count; index++)
                {
                    if (list[i].createTime >= ret[index].CreateTime)
                        break;
                }
                ret.Insert(index, AdpterDiary(list[i]));
            }
            return ret;
        }

        /// <summary>
        /// Copies display fields from one Diary into a new DiaryInfo, choosing the preview path and
        /// turning type and authority codes into display values.
        /// </summary>
        static DiaryInfo AdpterDiary(Diary diary)
        {
            DiaryInfo info = new DiaryInfo();
            // The fixed guest account name is shown as the label 游客 instead of the raw user name.
            if (diary.userName.Equals("DRATELIX_Guest_User_Countant"))
                info.Author = "游客";
            else
                info.Author = diary.userName;
            info.CreateTime = diary.createTime;
            info.DiaryName = diary.displayName;
            info.Rank = diary.Rank;
            info.Count = diary.PageCount;
            // Size reads as width and height joined by "x", e.g. 800 and 600 give "800x600".
            info.Size = diary.width.ToString() + "x" + diary.height.ToString();
            string bmpPath;
            if (diary == GobalVariable.EditingDiary)
                bmpPath = MainWindow.EditingPreviewName;
            else
                bmpPath = diary.GetDiaryPreviewImage();
            // Falls back to the bundled Images/DiaryFace.png when no preview path is available.
            if (bmpPath != null)
                info.Face = bmpPath;
            else
                info.Face = "Images/DiaryFace.png";
            // Diary.Classes is indexed by the type code; a class name with no case here leaves
            // Sort unassigned.
            switch (Diary.Classes[diary.type])
            {
                case "生活":
                    info.Sort = category.life;
                    break;
                case "随笔":
                    info.Sort = category.Essay;
                    break;
                case "动漫":
                    info.Sort = category.Anime;
                    break;
                case "作业":
                    info.Sort = category.Homework;
                    break;
                case "未分类":
                    info.Sort = category.UnClassfied;
                    break;
                case "其它":
                    info.Sort = category.others;
                    break;
                default:
                    break;
            }
            // Any authority other than PUBLIC_DIALY is labelled private (私有).
            if (diary.authority == Diary.Authority.PUBLIC_DIALY)
                info.Authority = "公开";
            else
                info.Authority = "私有";
            info.IsLock = GobalVariable.CanBeRevisedByUser(diary);
            info.Modity = GobalVariable.IsDiaryInfoCanbeRevisedByUser(diary);
            info.ModifyTime = diary.lastRevisedTime;
            info.IdName = "0";
            info.Directory = diary.directory;
            return info;
        }

        /// <summary>
        /// Converts in input order; unlike the GetDiarysBy methods, it does not sort.
        /// </summary>
        public static List<DiaryInfo> AdpterDiary(List<Diary> diarys)
        {
            List<DiaryInfo> ret = new List<DiaryInfo>();
            foreach (var item in diarys)
            {
                ret.Add(AdpterDiary(item));
            }
            return ret;
        }

        /// <summary>
        /// Searches only diaries on the same day as info.CreateTime and returns the first whose
        /// display name and directory both match, or null when none does.
        /// </summary>
        public static Diary GetSameDiary(DiaryInfo info)
        {
            List<Diary> list = UsersManager.GetInstance().GetCurrentUser().GetDiarysByDay(info.CreateTime);
            foreach (var item in list)
            {
                if (item.displayName.Equals(info.DiaryName) && item.directory.Equals(info.Directory))
                    return item;
            }
            return null;
        }
    }
}
