using System.Reflection;

namespace DiaryNameSpace
{
    /// <summary>
    /// 读取程序集的产品名、版本、公司和版权信息
    /// </summary>
    public static class AssemblyInfoOpt
    {
        /// <summary>
        /// The assembly that contains this class.
        /// </summary>
        private static Assembly assembly = Assembly.GetExecutingAssembly();

        public static string AssemblyProduct
        {
            // GetCustomAttribute gives null when the attribute is absent, so a missing attribute
            // throws NullReferenceException here and in the properties below.
            get { return ((AssemblyProductAttribute)assembly.GetCustomAttribute(typeof(AssemblyProductAttribute))).Product; }
        }

        public static string AssemblyVersion
        {
            get { return assembly.GetName().Version.ToString(); }
        }

        public static string AssemblyCompany
        {
            get { return ((AssemblyCompanyAttribute)assembly.GetCustomAttribute(typeof(AssemblyCompanyAttribute))).Company; }
        }

        public static string AssemblyCopyright
        {
            get { return ((AssemblyCopyrightAttribute)assembly.GetCustomAttribute(typeof(AssemblyCopyrightAttribute))).Copyright; }
        }
    }
}
