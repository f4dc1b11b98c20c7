/*
 * Shows a splash window with a progress bar while a tmp folder is prepared, then opens the Login
 * window. When the window loads it starts two threads: StartLogo steps Value from 0 to maxValue,
 * and LoadUserData recreates the tmp directory under the application base. These threads run off
 * the UI thread, so each progress update and the switch to Login are marshalled through the
 * Dispatcher. The threads are not joined, so Login can appear whether or not LoadUserData has
 * finished.
 */
namespace DiaryNameSpace
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using Management;
    using System.IO;
    using System.Threading;
    using System.Windows.Threading;
    using System.Diagnostics;

    public partial class Waitting : Window
    {
        private int minValue;
        /// <summary>
        /// The parameterless constructor keeps the default range of 0 to 100.
        /// </summary>
        private int maxValue = 100;

        private int value;
        public int Value
        {
            get
            {
                return value;
            }
            set
            {
                // The range check is inclusive; with the default range, 100 is accepted and 101
                // throws.
                if (value < minValue || value > maxValue)
                {
                    throw new Exception("value out of range");
                }
                this.value = value;
                this.updateProgressBar();
            }
        }

        void updateProgressBar()
        {
            Action<int> setBarValue = new Action<int>(
                (int value) =>
                {
                    this.theProgressBar.Value = value;
                }
            );
            // BeginInvoke queues the update on the window's UI thread, which lets the worker
            // thread in StartLogo call this method. Value is read when the update is queued.
            this.Dispatcher.BeginInvoke(setBarValue, new object[] { this.Value });
        }

        public Waitting()
        {
            this.InitializeComponent();

            // If the check fails, a message box is shown and the process is killed before the
            // window appears.
            if (!DetectDratelixDriverUtil.DetectDratelixDriver())
            {
                MessageBox.Show("您尚未插入友基公司的数位板, 无法使用本软件!", "友基数位板尚未插入");
                Process.GetCurrentProcess().Kill();
            }
        }

        public Waitting(int minvalue, int maxvalue)
        {
            this.InitializeComponent();
            this.minValue = minvalue;
            this.maxValue = maxvalue;
            // Goes through the setter, so it throws if 0 lies outside the given range. This
            // constructor makes no driver check.
            this.Value = 0;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            System.Threading.Thread logoThread = new System.Threading.Thread(new System.Threading.ThreadStart(StartLogo));
            System.Threading.Thread loadThread = new System.Threading.Thread(new System.Threading.ThreadStart(LoadUserData));
            logoThread.Start();
            loadThread.Start();
        }

        private void LoadUserData()
        {
            UsersManager um = UsersManager.GetInstance();
            try
            {
                // Delete and create are tried separately and their failures are ignored. If the
                // delete fails, the existing folder and its contents stay, and the create step is
                // then skipped.
                if (Directory.Exists(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "\\tmp\\"))
                {
                    Directory.Delete(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "\\tmp\\", true);
                }
            }
            catch
            { }
            try
            {
                if (!Directory.Exists(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "\\tmp\\"))
                {
                    Directory.CreateDirectory(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "\\tmp\\");
                }
            }
            catch (Exception)
            { }
        }

        private void StartLogo()
        {
            // The loop is inclusive: with maxValue 100 it makes 101 steps of 20 ms each, about two
            // seconds.
            for (int i = 0; i <= this.maxValue; ++i)
            {
                Thread.Sleep(20);
                this.Value = i;
                updateProgressBar();
            }
            // Send priority runs this switch ahead of other queued work. The Login window is
            // created on the UI thread, and closing this window ends the splash.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Send, new Action(
                () =>
                {
                    Login login = new Login();
                    login.Show();
                    this.Close();
                }
            ));
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
