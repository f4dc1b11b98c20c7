using System.Configuration;
using System.Diagnostics;

namespace prireLin
{
    class Program
    {
        static void Main(string[] args)
        {
            string websiteurl = ConfigurationManager.AppSettings["prireLin"];
            // Only a missing key yields null; an empty value still reaches Process.Start.
            if (websiteurl != null)
            {
                // Opens via the system's default handler, not a specific browser.
                Process.Start(websiteurl);
            }
        }
    }
}
