/*
 * Keeps one shared list of user accounts in memory, loads it from an encrypted text file in the
 * application folder and writes it back, and tracks which user is logged in. On first use the
 * private constructor reads the file, makes sure the workspace folder exists, registers the guest
 * and Admin accounts if they are missing, and then sets up the diary manager. Each saved record is
 * one tab-separated line (name, password, sex, birthday, workspace), after a first line holding
 * the workspace root. Registering, removing and moving the workspace all rewrite the whole file
 * through SaveUserData. Moving the workspace copies folders first, and if a later step throws it
 * puts the old paths back.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace Management
{
    /** 用户管理系统，用于管理用户的注册，登录，退出，和其他一些功能 */
    public class UsersManager
    {
        /// <summary>
        /// Result codes returned by LoadUserData, UserLogin and RegisterNewUser; callers compare
        /// against them, so each value must stay distinct.
        /// </summary>
        public const int SUCCESS = 0;                              //成功
        public const int INIT_ERROR_USRDATA_FILE_NOT_FOUND = 1;    //找不到用户数据库
        public const int LOGIN_ERROR_PASSWORD = 2;                 //登录错误，密码错误
        public const int LOGIN_ERROR_USR_NOT_EXIST = 3;            //登录错误，用户名不存在
        public const int REGISTER_ERROR_USR_NAME_EXIST = 4;        //注册错误，该用户已被注册
        public const int REGISTER_ERROR_PASSWORD_TOO_SHORT = 5;    //注册错误，密码太短

        //配置文件名字
        private const string file_name = "userData.dat";
        //文件夹路径
        private String File_Directory;

        //唯一的实例
        private static UsersManager manager;
        //当前登录的用户
        private User CurrentLoginUser = null;

        /// <summary>
        /// Root drive for all workspaces. The first line of the data file replaces it on load, and
        /// ChangeWorkSpace replaces it on a move; "D:" with the folder below gives
        /// "D:\DratelixWorkSpace".
        /// </summary>
        private String defaultWorkSpace = "D:";
        private String workspaceFolder = "DratelixWorkSpace";

        //从配置文件加载的用户列表
        private List<User> usrList = null;

        /** 获取公共的用户管理器 */
        public static UsersManager GetInstance()
        {
            // Created on the first call and reused afterwards, so the constructor's file loading
            // and default-account registration run once per process.
            if (manager == null)
            {
                manager = new UsersManager();
            }
            return manager;
        }

        public String GetWorkSpace()
        {
            // Joins root and folder with a backslash, e.g. "D:" and "DratelixWorkSpace" become
            // "D:\DratelixWorkSpace"; the constructor, CopyWorkSpace and RegisterNewUser build the
            // same path.
            return defaultWorkSpace + "\\" + workspaceFolder;
        }

        //析构函数
        ~UsersManager()
        {
            //总要记得在这里保存数据
            SaveUserData();
        }

        /** 创建一个指定文件路径的系统管理器实例
         * 否则，必须要通过GetInstance方法获取实例 */        
        private UsersManager(String cfgFile_directory)
        {            
            //操作系统的文件路径
            File_Directory = cfgFile_directory;
            //加载用户数据
            LoadUserData();

            // Default accounts are added only when absent, so a reload does not create them twice;
            // each RegisterNewUser call also rewrites the data file.
            if (!IsContainGuestUser())
            {
                RegisterNewUser("DRATELIX_Guest_User_Countant", "DRATELIX_Guest_User_Countant", User.SEX.Male, new DateTime(1, 1, 1), defaultWorkSpace);
            }

            if (!IsContainAdminUser())
            {
                RegisterNewUser("Admin", "ADMIN_PASSWORD_PLACEHOLDER", User.SEX.Male, new DateTime(1, 1, 1), defaultWorkSpace);
            }
        }

        /** 用户列表里面 是否有Admin用户 */
        public Boolean IsContainAdminUser()
        {
            // A null list is replaced by an empty one here, so the registration that follows a
            // false result has a list to add to.
            if (usrList == null)
            {
                usrList = new List<User>();
                return false;
            }
            foreach (User usr in usrList)
            {
                if (usr.UsrName.Equals("Admin"))
                {
                    return true;
                }
            }
            return false;
        }

        /** 用户列表里面 是否有Guest用户 */
        public Boolean IsContainGuestUser()
        {
            // Same null handling as the Admin check, so whichever check runs first leaves a usable
            // empty list.
            if (usrList == null)
            {
                usrList = new List<User>();
                return false;
            }
            foreach (User usr in usrList)
            {
                if (usr.UsrName.Equals("DRATELIX_Guest_User_Countant"))
                {
                    return true;
                }
            }
            return false;
        }

        //只允许通过GetInstance方法获取实例，构造方法设置为私有
        private UsersManager()
        {            
            // LoadUserData and SaveUserData append the file name straight onto this string with no
            // separator, so the directory string must already end in one.
            File_Directory = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;

            // Loading must come before the default-account checks; otherwise existing Guest and
            // Admin records would not be seen and would be registered again.
            LoadUserData();

            // The root folder is created before the defaults are registered, because each new
            // account gets a subfolder inside it.
            if (!Directory.Exists(defaultWorkSpace + "\\" + workspaceFolder))
            {
                Directory.CreateDirectory(defaultWorkSpace + "\\" + workspaceFolder);
            }

            if (!IsContainGuestUser())
            {
                RegisterNewUser("DRATELIX_Guest_User_Countant", "DRATELIX_Guest_User_Countant", User.SEX.Male, new DateTime(1, 1, 1), defaultWorkSpace);
            }

            if (!IsContainAdminUser())
            {
                RegisterNewUser("Admin", "ADMIN_PASSWORD_PLACEHOLDER", User.SEX.Male, new DateTime(1, 1, 1), defaultWorkSpace);
            }  

            //我们要保证默认数据库存在
            UserDialysManager.GetInstance(defaultWorkSpace + "\\" + workspaceFolder);
        }

        //加载用户数据列表
        private int LoadUserData()
        {
            if (usrList == null)
            {
                usrList = new List<User>();
            }
            StreamReader m_streamReader = null;
            try
            {
                // Path is directory plus file name joined directly, matching SaveUserData.
                FileInfo fInfo = new FileInfo(File_Directory + file_name);

                //输出文件不存在异常
                if (!fInfo.Exists)
                {
                    // A missing file returns before the list is cleared, so any entries already in
                    // memory stay; the constructor then registers the defaults.
                    return INIT_ERROR_USRDATA_FILE_NOT_FOUND;
                }
                usrList.Clear();//清空之前的数据列表

                //打开文件读
                FileStream inputSteam = fInfo.OpenRead();
                m_streamReader = new StreamReader(inputSteam);
                //读出所有内容
                String Content_Get = "";
                String Content_Tmp;
                // ReadLine drops line breaks, so all lines are joined with nothing between them
                // before decryption.
                while ((Content_Tmp = m_streamReader.ReadLine()) != null)
                { Content_Get += Content_Tmp; }

                //解密
                if (Content_Get.Equals(""))
                {
                    m_streamReader.Close();
                    // An empty file is reported with the same code as a missing one, and the list
                    // is left cleared.
                    return INIT_ERROR_USRDATA_FILE_NOT_FOUND;
                }
                try
                {
                    Content_Get = JhEncrypt.Decrypt(Content_Get);
                }
                catch (Exception e)
                {
                    m_streamReader.Close();
                    // Decryption failure is also reported as a missing file, leaving an empty
                    // list.
                    return INIT_ERROR_USRDATA_FILE_NOT_FOUND;
                }

                // SaveUserData ends each record with "\n", so the last element after this split is
                // empty; the five-field check below skips it.
                String[] eachUsrLines = Content_Get.Split("\n".ToCharArray());
                // The first line is the workspace root that SaveUserData writes before the
                // records.
                defaultWorkSpace = eachUsrLines[0];
                foreach (String eachUsr in eachUsrLines)
                {
                    //字段以制表符分隔，旧文件以空格分隔
                    String[] eachArgs = eachUsr.Split((eachUsr.Contains("\t") ? "\t" : " ").ToCharArray());
                    // Only lines with exactly five fields become users, which skips both the root
                    // line and the blank trailing element.
                    if (eachArgs.Length == 5)
                    {
                        User usr = new User();
                        usr.UsrName = eachArgs[0];
                        usr.PassWord = eachArgs[1];
                        // Any value other than "male" is read as Female.
                        if (eachArgs[2].Equals("male"))
                        {
                            usr.Sex = User.SEX.Male;
                        }
                        else
                        {
                            usr.Sex = User.SEX.Female;
                        }
                        //按其他区域格式保存的生日读不出时记为0001-1-1，不丢弃其后的用户
                        DateTime birthday;
                        DateTime.TryParse(eachArgs[3], out birthday);
                        usr.Birthday = birthday;
                        usr.workspace = eachArgs[4];
                        usrList.Add(usr);
                    }
                }

                m_streamReader.Close();//关闭文件输出流

                //清除数据表中的同名重复部分，至少2个元素的时候开始清除
                for (int i=0;i< usrList.Count;i++)
                {
                    // j advances only when nothing is removed, because RemoveAt shifts the next
                    // item into index j. Example: names [A, B, A, A] with i=0 remove index 2 twice
                    // and give [A, B], so the first occurrence is kept.
                    for (int j= i+1;j< usrList.Count;)
                    {
                        if (usrList[i].UsrName == usrList[j].UsrName)
                        {
                            usrList.RemoveAt(j);
                        }
                        else
                        {
                            j++;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any other exception closes the reader and falls through to SUCCESS, keeping
                // whatever records were read before it.
                if (m_streamReader != null)
                {
                    m_streamReader.Close();
                }
            }
            return SUCCESS;
        }

        //保存用户数据
        public int SaveUserData()
        {
            String Content_ToSave = "";
            FileInfo fInfo = new FileInfo(File_Directory + file_name);

            //先删后创建
            if (fInfo.Exists)
            {
                // The old file is deleted before the null check, so with no list loaded the file
                // is removed and not written again.
                fInfo.Delete();
            }

            //在用户数据模块还未开启时，显然不应该创建这个文件
            if (usrList == null)
            {
                return SUCCESS;
            }

            // The file is recreated empty and then filled with the full list; there is no partial
            // update.
            StreamWriter m_streamWriter = fInfo.CreateText();

            //用户列表
            Content_ToSave += defaultWorkSpace + "\n";
            foreach (User usr in usrList)
            {
                if (usr.Sex == User.SEX.Male)
                {
                    // Fields are written in the order LoadUserData reads them. The birthday uses
                    // ToShortDateString in the current culture and is read back with TryParse, so
                    // a file written under another culture may load with a default birthday.
                    Content_ToSave += usr.UsrName + "\t" + usr.PassWord + "\tmale\t" + usr.Birthday.ToShortDateString() + "\t" + usr.workspace + "\n";
                }
                else
                {
                    Content_ToSave += usr.UsrName + "\t" + usr.PassWord + "\tfemale\t" + usr.Birthday.ToShortDateString() + "\t" + usr.workspace + "\n";
                }
            }

            //加密
            Content_ToSave = JhEncrypt.Encrypt(Content_ToSave);

            //向输出缓冲流 写出加密后的字符串
            m_streamWriter.Write(Content_ToSave);

            // Closing flushes the encrypted text to disk; before this point the file may still be
            // empty.
            m_streamWriter.Close();//关闭文件输出流

            return SUCCESS;
        }



        /** 用户名是否已经被注册 */
        private Boolean IsUserRegistered(String usrName)
        {
            // A list that has not been loaded counts as no users registered.
            if (usrList == null)
            {
                return false;
            }
            foreach (User usr in usrList)
            {
                if (usr.UsrName.Equals(usrName))
                {
                    return true;
                }
            }
            return false;
        }

        /** 检查用户密码是否正确 */
        private Boolean IsPasswordCorrect(String usrName, String passWord)
        {
            // Name and password must match on the same record, compared exactly. UserLogin calls
            // IsUserRegistered first, and that returns false on a null list, so the list is never
            // null when this runs from there.
            foreach (User usr in usrList)
            {
                if (usr.UsrName.Equals(usrName) && usr.PassWord.Equals(passWord))
                {
                    return true;
                }
            }
            return false;

        }

        /** 获取指定用户名对应的用户对象字段 */
        private User GetUser(String usrName)
        {
            // Returns the first match. Load removes duplicate names and registration refuses them,
            // so at most one record matches.
            foreach (User usr in usrList)
            {
                if (usr.UsrName.Equals(usrName))
                {
                    return usr;
                }
            }
            return null;
        }

        /** 用户通过账号密码登陆 */
        public int UserLogin(String usrName, String passWord)
        {
            // The existence check comes first, so an unknown name reports NOT_EXIST instead of a
            // password error.
            if (!IsUserRegistered(usrName))
            {
                return LOGIN_ERROR_USR_NOT_EXIST;
            }
            if (!IsPasswordCorrect(usrName, passWord))
            {
                return LOGIN_ERROR_PASSWORD;
            }
            // The logged-in user is the same record held in the list, found again by name.
            CurrentLoginUser = GetUser(usrName);
            return SUCCESS;
        }

        /** 用户以游客身份登录 */
        public int UserLoginAsGuest()
        {
            // Returns SUCCESS even when no guest record exists; the current user is then null.
            CurrentLoginUser = GetUser("DRATELIX_Guest_User_Countant");
            return SUCCESS;
        }

        /** 获取用户对象字段 */
        public User GetCurrentUser()
        {
            return CurrentLoginUser;
        }

        /// <summary>
        /// Finds the first record named "Admin", or returns null if there is none.
        /// </summary>
        public User GetAdminUser()
        {
            foreach(User user in usrList)
            {
                if (user.UsrName.Equals("Admin"))
                {
                    return user;
                }
            }
            return null;
        }

        /** 用户退出登录 */
        public void UserLogout()
        {
            CurrentLoginUser = null;
        }

        /** 获取当前用户的账户名 */
        public String GetCurrentUserName()
        {
            if (CurrentLoginUser != null)
            {
                return CurrentLoginUser.UsrName;
            }
            // Returns an empty string when nobody is logged in, so callers need no null check.
            return "";
        }

        /** 获取所有已注册的用户名列表 */
        public List<String> GetAllUsers()
        {
            List<String> usrNameList = new List<String>();
            if (usrList == null)
            {
                return usrNameList;
            }
            foreach (User usr in usrList)
            {
                usrNameList.Add(usr.UsrName);
            }
            return usrNameList;
        }

        /// <summary>
        /// Returns the same records as the list minus the guest account, in list order, inside a
        /// new list object.
        /// </summary>
        public List<User> GetUsers()
        {
            List<User> result = new List<User>();
            if (usrList == null)
            {
                return result;
            }
            foreach (User usr in usrList)
            {
                if (!usr.UsrName.Equals("DRATELIX_Guest_User_Countant"))
                {
                    result.Add(usr);
                }
            }
            return result;
        }

        /** 获取当前已经被注册的用户数量 */
        public int GetRegisteredUserCount()
        {
            if (usrList != null)
            {
                // The count includes the guest and Admin accounts registered by the constructor.
                return usrList.Count;
            }
            return 0;
        }

        /** 通过用户名 密码 生日 注册新用户 若用户名已存在，会注册失败 */
        public int RegisterNewUser(String usrName, String passWord, User.SEX sex, DateTime birthday)
        {
            // Uses whatever root is current, which ChangeWorkSpace or a load may have changed.
            return RegisterNewUser(usrName, passWord, sex, birthday, defaultWorkSpace);
        }

        public int RegisterNewUser(String usrName, String passWord, User.SEX sex, DateTime birthday,String WorkSpace)
        {
            // The duplicate check comes first, so an existing name reports NAME_EXIST even when
            // its password is also too short.
            if (IsUserRegistered(usrName))
            {
                return REGISTER_ERROR_USR_NAME_EXIST;
            }
            // Passwords need at least three characters: "ab" is rejected and "abc" is accepted.
            if (passWord.Length < 3)
            {
                return REGISTER_ERROR_PASSWORD_TOO_SHORT;
            }

            //注册一个新用户对象
            User usr = new User();
            usr.UsrName = usrName;
            usr.PassWord = passWord;
            usr.Sex = sex;
            usr.Birthday = birthday;

            // Root "D:" and name "Admin" give "D:\DratelixWorkSpace\Admin\", which keeps a
            // trailing separator; ChangeWorkSpace rebuilds the path in the same form.
            usr.workspace = WorkSpace + "\\" + workspaceFolder + "\\" + usr.UsrName + "\\";

            if(usrList == null)
            {
                usrList = new List<User>();
            }
           
            // An existing folder is reused and the user is still added; only a new folder needs
            // creating.
            if (!Directory.Exists(WorkSpace + "\\" + workspaceFolder + "\\" + usr.UsrName))
            {
                try
                {
                    Directory.CreateDirectory(WorkSpace + "\\" + workspaceFolder + "\\" + usr.UsrName);
                    usrList.Add(usr);
                    //保存到文件
                    SaveUserData();
                    return SUCCESS;
                }
                catch
                {
                    // If the folder cannot be created, the user is not added and the same code as
                    // a duplicate name is returned.
                    return REGISTER_ERROR_USR_NAME_EXIST;
                }
            }
            else
            {
                //保存到文件
                usrList.Add(usr);
                SaveUserData();
                return SUCCESS;
            }
        }

        /** 彻底删除一个用户 */
        public void RemoveUsr(User usr)
        {
            if (usrList != null)
            {
                for (int i = 0; i < usrList.Count; i++)
                {
                    // The match uses the record's Equals, and the loop stops after the first
                    // removal.
                    if (usrList[i].Equals(usr))
                    {
                        usrList.Remove(usr);
                        break;
                    }
                }
            }

            // Diaries whose owner name matches are handed to the guest account and made public, so
            // they stay reachable after the user is gone.
            List<Diary> diaryList = UserDialysManager.GetInstance().GetDialyList();
            Diary diary = null;
            foreach (Diary diy in diaryList)
            {
                if (diy.userName.Equals(usr.UsrName))
                {
                    diary = diy;

                    diary.userName = "DRATELIX_Guest_User_Countant";
                    diary.userPassWord = "DRATELIX_Guest_User_Countant";
                    diary.authority = Diary.Authority.PUBLIC_DIALY;

                    //如果日记尚未脏，脏的日记，它回自动保存到描述文件里面
                    if (!diary.IsDirty)
                    {
                        // Only diaries that are not dirty are written here.
                        diary.SaveDialyToDescriptionFile();
                    }
                }
            }

            // Rewrites the data file without the removed user.
            SaveUserData();
        }

        /** 修改工作目录 */
        public void ChangeWorkSpace(String dstWorkSpace)
        {
            // Only paths starting with drive letters C through H are accepted. A trailing
            // separator is refused because paths are built by adding "\" and the folder name; for
            // example "E:\Data" passes and "E:\Data\" returns without doing anything.
            if(dstWorkSpace.StartsWith("C:")
                || dstWorkSpace.StartsWith("D:")
                || dstWorkSpace.StartsWith("E:")
                || dstWorkSpace.StartsWith("F:")
                || dstWorkSpace.StartsWith("G:")
                || dstWorkSpace.StartsWith("H:")
                )
            {
                if (dstWorkSpace.EndsWith("\\") || dstWorkSpace.EndsWith("/"))
                {
                    return;
                }
                if (!Directory.Exists(dstWorkSpace))
                {
                    return;
                }
            }
            else
            {
                return;
            }

            // The old root is kept for rolling back and for deleting the old folder after a
            // successful move.
            String oldWorkSpace = defaultWorkSpace;
            //先复制工作空间
            try
            {
                // Files are copied before any path changes, so a failed copy returns with every
                // path and the old folder untouched.
                CopyWorkSpace(dstWorkSpace);
            }
            catch (Exception e)
            {
                return;
            }
            try
            {
                //先对一切值更改
                foreach (User user in usrList)
                {
                    // Each user's workspace is rebuilt under the new root in the same form
                    // RegisterNewUser uses.
                    user.workspace = dstWorkSpace + "\\" + workspaceFolder + "\\" + user.UsrName + "\\";
                    List<Diary> dia = user.getDialys();
                    foreach (Diary d in dia)
                    {
                        //日记文件夹名不变，工作空间外的日记不动
                        d.ReplaceDirectory(d.directory.Replace(oldWorkSpace + "\\" + workspaceFolder, dstWorkSpace + "\\" + workspaceFolder));
                    }
                }
                // The root changes only after every user and diary path has been rewritten, so the
                // saved file and the diary data agree.
                defaultWorkSpace = dstWorkSpace;
                SaveUserData();
                UserDialysManager.GetInstance().SaveDialyData();
            }
            catch (Exception e)
            {
                // Rollback applies the reverse replacement, moving paths from the new root back to
                // the old one.
                foreach (User user in usrList)
                {
                    user.workspace = oldWorkSpace + "\\" + workspaceFolder + "\\" + user.UsrName + "\\";
                    List<Diary> dia = user.getDialys();
                    foreach (Diary d in dia)
                    {
                        d.ReplaceDirectory(d.directory.Replace(dstWorkSpace + "\\" + workspaceFolder, oldWorkSpace + "\\" + workspaceFolder));
                    }
                }
                // The old root is restored and saved again; the return below skips the deletion,
                // so the old folder survives.
                defaultWorkSpace = oldWorkSpace;
                SaveUserData();
                UserDialysManager.GetInstance().SaveDialyData();
                //改回旧工作空间后，旧工作空间不能删除
                return;
            }
            //删除旧工作空间
            DeleteFolder(oldWorkSpace + "\\" + workspaceFolder);
        }

        /** 拷贝工作空间 */
        public void CopyWorkSpace(String dstWork)
        {
            // Makes sure the destination workspace folder exists before the recursive copy.
            if (!Directory.Exists(dstWork + "\\" + workspaceFolder))
            {
                Directory.CreateDirectory(dstWork + "\\" + workspaceFolder);
            }
            // Copies the whole tree under the current root's workspace folder into the same folder
            // name under the new root.
            CopyFolder(defaultWorkSpace + "\\" + workspaceFolder, dstWork + "\\" + workspaceFolder);
        }

        /// <summary>
        /// Recurses into each subfolder first and then copies the files. The overwrite flag
        /// replaces files already at the destination, so a repeated copy does not throw on existing
        /// names.
        /// </summary>
        private static void CopyFolder(string from, string to)
        {
            if (!Directory.Exists(to))
                Directory.CreateDirectory(to);

            // 子文件夹
            foreach (string sub in Directory.GetDirectories(from))
                CopyFolder(sub + "\\", to + "\\" + Path.GetFileName(sub) + "\\");

            // 文件
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, to + "\\" + Path.GetFileName(file), true);
        }
        /* 删除文件夹和下面的所有子文件夹及文件
         * @param dir：指定文件夹的路径
         */
        private void DeleteFolder(string dir)
        {
            // Deletes depth-first: files are removed and subfolders recursed before the folder
            // itself. This order matters because Directory.Delete without the recursive flag needs
            // an empty folder.
            if (Directory.Exists(dir))
            {
                foreach (string d in Directory.GetFileSystemEntries(dir))
                {
                    if (File.Exists(d))
                    {
                        File.Delete(d);
                    }
                    else
                    {
                        
                        DeleteFolder(d);
                    }
                }
                Directory.Delete(dir);
            }
        }
    }
}
