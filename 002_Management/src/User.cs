/*
 * Holds one account's name, password, sex, birthday and workspace path, and creates, deletes and
 * lists that account's diaries through the single UserDialysManager instance. The dairys field
 * caches the last list fetched by getDialys; creating or deleting a diary resets it to null, and
 * getDialys always fetches afresh. GetDiarysByDay builds on getDialys to pick out the diaries of
 * one day.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Threading;
namespace Management
{
    public class User
    {
        public enum SEX { Male=0, Female=1 };       
        private User.SEX sex;
        /// <summary>
        /// Last list fetched for this user; it is null after a create or delete.
        /// </summary>
        private List<Diary> dairys;

        /*//--提供对User各属性的访问方法--//*/
        public string UsrName
        {
            get { return usrName; }
            set { usrName = value; }
        }
        public string PassWord
        {
            get { return passWord; }
            set { passWord = value; }
        }
        public User.SEX Sex
        {
            get { return sex; }
            set { sex = value; }
        }
        public DateTime Birthday
        {
            get { return birthday; }
            set { birthday = value; }
        }
        /// <summary>
        /// BirthdayYear, BirthdayMonth and BirthdayDay are read-only parts of Birthday, which
        /// defaults to the moment the User was constructed.
        /// </summary>
        public int BirthdayYear
        {
            get { return this.Birthday.Year; }
        }
        public int BirthdayMonth
        {
            get { return this.Birthday.Month; }
        }
        public int BirthdayDay
        {
            get { return this.Birthday.Day; }
        }


        /*//--详细方法--//*/
        public User()
        {
        }
        
        public List<Diary> getDialys()
        {
            UserDialysManager dialyManager = UserDialysManager.GetInstance();
            return dairys = dialyManager.GetUserDialy(this);
        }
        /// <summary>
        /// Picks a directory not yet on disk by appending a counter to workspace + DialyName: if
        /// Trip and Trip0 exist, Trip1 is used. workspace is joined with no separator added.
        /// Returns null when the new Diary reports it did not initialize or the manager does not
        /// accept it; on success the cached list is cleared.
        /// </summary>
        public Diary NewDialy(string DialyName, Diary.Authority authority, bool asFrontPage, int width, int height)
        {
            UserDialysManager dialyManager = UserDialysManager.GetInstance();
            int count = 0;
            string diaryDirectory = this.workspace + DialyName;
            while (Directory.Exists(diaryDirectory))
            {
                diaryDirectory = this.workspace + DialyName + count.ToString();
                count++;
            }
            Diary diary = new Diary(usrName, passWord, diaryDirectory, DialyName, authority, asFrontPage, height, width);
            if (!diary.IsInitialize)
            {
                return null;
            }
            if(dialyManager.AddNewDialy(diary,this))
            {
                this.dairys = null;
                return diary;
            }
            
            return null;
        }
        /// <summary>
        /// Same as the other overload, with directory in place of workspace.
        /// </summary>
        public Diary NewDialy(string directory,string DialyName, Diary.Authority authority, bool asFrontPage, int width, int height)
        {
            UserDialysManager dialyManager = UserDialysManager.GetInstance();
            int count = 0;
            // directory takes the place of workspace, so it too must end with a path separator.
            string diaryDirectory = directory + DialyName;
            while (Directory.Exists(diaryDirectory))
            {
                diaryDirectory = directory + DialyName + count.ToString();
                count++;
            }
            Diary diary = new Diary(usrName,passWord,diaryDirectory,DialyName,authority,asFrontPage,height,width);
            if (!diary.IsInitialize)
            {
                return null;
            }
            if (dialyManager.AddNewDialy(diary, this))
            {
                this.dairys = null;
                return diary;
            }

            return null;
        }

        /// <summary>
        /// Only a diary whose userName equals this user's name is passed to the manager; the result
        /// is false for another user's diary or when removal fails, and the cache is cleared only
        /// on success.
        /// </summary>
        public bool DeleteDialy(Diary diary)
        {
            if (diary.userName.Equals(usrName))
            {
                UserDialysManager dialyManager = UserDialysManager.GetInstance();
                if (dialyManager.RemoveDialy(diary))
                {
                    this.dairys = null;
                    return true;
                }
            }
            return false;

        }

        //获取指定天创建的作品
        public List<Diary> GetDiarysByDay(DateTime date)
        {
            // Keeps diaries whose createTime falls on the same calendar day as date, ignoring the
            // time of day, and inserts each before the first entry whose lastRevisedTime is not
            // later, so the list runs from latest to earliest revision. For example, revisions at
            // 30 and 20 followed by one at 25 give 30, 25, 20; an equal time goes ahead of the
            // existing one.
            List<Diary> result = new List<Diary>();
            List<Diary> diarys = this.getDialys();
            // A null from getDialys yields an empty list rather than null.
            if (diarys == null)
            {
                return result;
            }
            foreach (Diary d in diarys)
            {
                if (d.createTime.Date.Year == date.Date.Year && d.createTime.Date.Month == date.Date.Month && d.createTime.Date.Day == date.Date.Day)
                {
                    int i = 0;
                    if (result.Count == 0)
                    {
                        result.Add(d);
                    }
                    else
                    {
                        while (result[i].lastRevisedTime > d.lastRevisedTime)
                        {
                            i++;
                            if (i >= result.Count)
                            {
                                break;
                            }
                        }
                        result.Insert(i, d);
                    }
                }
            }
            return result;
        }

        /****用户基本属性****/
        private string usrName = "";        
        private string passWord = "";
        private DateTime birthday = DateTime.Now;
        private string email = "None";

        public string workspace = "";
    }
}
