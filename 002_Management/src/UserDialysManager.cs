using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;

namespace Management
{
    /** 日记管理器，登记所有用户的日记，保存在程序目录的DialyData.xml里 */
    public class UserDialysManager
    {
        //配置文件名字
        private const string file_name = "DialyData.xml";
        //文件夹路径
        private String File_Directory;

        //唯一的实例
        private static UserDialysManager manager;

        //已登记的日记
        private List<Diary> dialyList = new List<Diary>();

        /// <summary>
        /// The first call builds the instance, and building it reads DialyData.xml from the program
        /// directory.
        /// </summary>
        public static UserDialysManager GetInstance()
        {
            if (manager == null)
            {
                manager = new UserDialysManager();
            }
            return manager;
        }

        /** 获取实例，并保证工作目录和数据库文件存在 */
        public static UserDialysManager GetInstance(String workspaceDir)
        {
            UserDialysManager dialyManager = GetInstance();
            if (!Directory.Exists(workspaceDir))
            {
                Directory.CreateDirectory(workspaceDir);
            }
            // The file lives in the program directory. When it is missing, the list loaded so far
            // is written out, so the file exists afterwards.
            if (!File.Exists(dialyManager.File_Directory + file_name))
            {
                dialyManager.SaveDialyData();
            }
            return dialyManager;
        }

        private UserDialysManager()
        {
            File_Directory = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
            LoadDialyData();
        }

        //加载日记列表，打不开的日记不登记
        private void LoadDialyData()
        {
            // A missing or malformed file ends loading silently, and diaries read before the error
            // stay registered.
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(File_Directory + file_name);
                foreach (XmlElement dialyKey in doc.DocumentElement.GetElementsByTagName("Dialy"))
                {
                    Diary diary = new Diary(dialyKey.GetAttribute("directory"));
                    // Diaries that fail to open are dropped here, so they vanish from the file at
                    // the next save.
                    if (diary.IsInitialize)
                    {
                        dialyList.Add(diary);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        //保存日记列表
        internal void SaveDialyData()
        {
            // Rewrites the whole file from dialyList each time.
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("DialyData");
            foreach (Diary diary in dialyList)
            {
                XmlElement dialyKey = doc.CreateElement("Dialy");
                dialyKey.SetAttribute("directory", diary.directory);
                root.AppendChild(dialyKey);
            }
            doc.AppendChild(root);
            doc.Save(File_Directory + file_name);
        }

        /** 所有日记 */
        public List<Diary> GetDialyList()
        {
            // This is a copy, so callers cannot register or unregister through it. The Diary
            // objects are shared.
            return new List<Diary>(dialyList);
        }

        /** 指定用户的日记 */
        public List<Diary> GetUserDialy(User usr)
        {
            return dialyList.FindAll(d => d.userName == usr.UsrName);
        }

        /** 为用户登记一本日记，已登记或未初始化的日记登记失败 */
        public bool AddNewDialy(Diary diary, User usr)
        {
            if (diary == null || !diary.IsInitialize || IsContain(diary))
            {
                return false;
            }
            // A diary owned by someone else takes this user's name and password. Its description
            // file is rewritten before it is registered.
            if (diary.userName != usr.UsrName)
            {
                diary.userName = usr.UsrName;
                diary.userPassWord = usr.PassWord;
                diary.SaveDialyToDescriptionFile();
            }
            dialyList.Add(diary);
            SaveDialyData();
            return true;
        }

        /** 取消登记并删除日记的文件 */
        public bool RemoveDialy(Diary diary)
        {
            Diary registered = dialyList.Find(d => d == diary || d.directory == diary.directory);
            if (registered == null)
            {
                return false;
            }
            dialyList.Remove(registered);
            // The list is saved before the files are deleted.
            SaveDialyData();
            diary.DestoryDialy();
            return true;
        }

        /** 是否已登记（同一对象或同一文件夹） */
        public bool IsContain(Diary diary)
        {
            // The same object or the same folder counts as the same diary.
            return dialyList.Exists(d => d == diary || d.directory == diary.directory);
        }
    }
}
