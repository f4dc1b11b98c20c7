using System;
using System.Windows;

namespace DiaryNameSpace
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Kept in a field so the mutex stays referenced while the app runs.
        /// </summary>
        private System.Threading.Mutex mutex;
        public App()
        {
            this.Startup += new System.Windows.StartupEventHandler(App_Startup);
        }

        private void App_Startup(object sender, StartupEventArgs e)
        {
            bool createdNew;
            this.mutex = new System.Threading.Mutex(true, @"WpfMuerterrrterterttex", out createdNew);
            // createdNew is false when another process already created this named mutex.
            if (!createdNew)
            {
                System.Windows.MessageBox.Show(@"程序已经在运行!");
                System.Environment.Exit(0);
            }
        }
    }

}
