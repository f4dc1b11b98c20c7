using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using Management;
using Xunit;

public class UsersManagerTests
{
    static readonly string UserData = AppDomain.CurrentDomain.BaseDirectory + "userData.dat";

    // A new process starts with no managers: clear the singletons as a restart would.
    static UsersManager Restart()
    {
        // The field is found by its name, "manager". Renaming it breaks every test here.
        typeof(UsersManager).GetField("manager", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        typeof(UserDialysManager).GetField("manager", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        return UsersManager.GetInstance();
    }

    /// <summary>
    /// userData.dat sits beside the test binaries, not in the new current directory, so it is
    /// deleted separately. File.Delete does not throw when the file is missing.
    /// </summary>
    static void FreshStart()
    {
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        Directory.SetCurrentDirectory(dir);
        File.Delete(UserData);
    }

    [Fact]
    public void RegisterLoginAndGuestLogin()
    {
        FreshStart();
        UsersManager manager = Restart();

        Assert.Equal(UsersManager.SUCCESS, manager.RegisterNewUser("alice", "secret", User.SEX.Female, new DateTime(2000, 1, 2)));
        Assert.Equal(UsersManager.REGISTER_ERROR_USR_NAME_EXIST, manager.RegisterNewUser("alice", "other", User.SEX.Male, DateTime.Today));
        Assert.Equal(UsersManager.REGISTER_ERROR_PASSWORD_TOO_SHORT, manager.RegisterNewUser("bob", "ab", User.SEX.Male, DateTime.Today));
        Assert.Equal(UsersManager.LOGIN_ERROR_USR_NOT_EXIST, manager.UserLogin("bob", "abc"));
        Assert.Equal(UsersManager.LOGIN_ERROR_PASSWORD, manager.UserLogin("alice", "wrong"));
        Assert.Null(manager.GetCurrentUser());

        Assert.Equal(UsersManager.SUCCESS, manager.UserLogin("alice", "secret"));
        Assert.Equal("alice", manager.GetCurrentUserName());
        // The user folder is expected as the workspace path joined with a backslash.
        Assert.True(Directory.Exists(manager.GetWorkSpace() + "\\alice"));

        Assert.Equal(UsersManager.SUCCESS, manager.UserLoginAsGuest());
        Assert.Equal("DRATELIX_Guest_User_Countant", manager.GetCurrentUserName());
        Assert.Empty(manager.GetCurrentUser().getDialys());
    }

    [Fact]
    public void UserDataSurvivesRestartEncrypted()
    {
        FreshStart();
        Restart().RegisterNewUser("carol", "pass123", User.SEX.Female, new DateTime(1999, 5, 6));

        string stored = File.ReadAllText(UserData);
        // The stored file must not hold the user name as plain text.
        Assert.DoesNotContain("carol", stored);

        UsersManager manager = Restart();
        Assert.Equal(UsersManager.SUCCESS, manager.UserLogin("carol", "pass123"));
        Assert.Equal(User.SEX.Female, manager.GetCurrentUser().Sex);
        Assert.Equal(new DateTime(1999, 5, 6), manager.GetCurrentUser().Birthday);
        // Admin is listed after the restart although this test never registers it.
        Assert.Contains("Admin", manager.GetAllUsers());
    }

    [Fact]
    public void PasswordWithSpaceSurvivesRestart()
    {
        FreshStart();
        // A file written before this version: one account a line, fields separated by spaces.
        File.WriteAllText(UserData, JhEncrypt.Encrypt("D:\ndave pass123 male 5/6/1999 D:\\DratelixWorkSpace\\dave\\\n"));
        Restart().RegisterNewUser("erin", "my secret", User.SEX.Female, new DateTime(2000, 1, 2));

        UsersManager manager = Restart();
        Assert.Equal(UsersManager.SUCCESS, manager.UserLogin("dave", "pass123"));
        Assert.Equal(UsersManager.SUCCESS, manager.UserLogin("erin", "my secret"));
    }

    [Fact]
    public void BirthdayFromOtherRegionalFormatKeepsLaterUsers()
    {
        FreshStart();
        CultureInfo culture = CultureInfo.CurrentCulture;
        // The tests change the process-wide current directory, culture and singletons. They rely
        // on xUnit running tests in one class one at a time.
        CultureInfo.CurrentCulture = new CultureInfo("en-GB");
        UsersManager manager = Restart();
        manager.RegisterNewUser("dave", "pass123", User.SEX.Male, new DateTime(1999, 5, 13));
        manager.RegisterNewUser("erin", "pass456", User.SEX.Female, new DateTime(2000, 1, 2));

        // Under en-GB, 13 May 1999 is written 13/05/1999, and en-US reads the first field as a
        // month, so 13 is invalid. Dave must still be listed, and erin, saved after him, must
        // still log in.
        CultureInfo.CurrentCulture = new CultureInfo("en-US");
        manager = Restart();
        // The culture is restored before the asserts, so a failing assert leaves it as it was.
        CultureInfo.CurrentCulture = culture;
        Assert.Contains("dave", manager.GetAllUsers());
        Assert.Equal(UsersManager.SUCCESS, manager.UserLogin("erin", "pass456"));
    }
}
