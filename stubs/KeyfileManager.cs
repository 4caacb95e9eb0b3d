// Stand-in for KeyfileManager of the maker's licence library Allies.Security, which cannot be had:
// it only finds the product's home folder under the user's application-data folder.
using System;
using System.IO;

namespace Allies.Security
{
    public class KeyfileManager
    {
        public string companyName { get; set; }
        public string productName { get; set; }

        public string getHomeDir()
        {
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), companyName, productName);
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
