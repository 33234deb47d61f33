// Stand-in for the host program's session library: the session is the one of the company that
// is open, and only its data folder is used here. The folder is named by the environment
// variable COMPANY_DATA_FOLDER, else it is the current folder.
using System;
using System.IO;

namespace Sage.Data.CRE
{
    public static class CRESessionFactory
    {
        public static CRESession GetCRESession()
        {
            var folder = Environment.GetEnvironmentVariable("COMPANY_DATA_FOLDER");
            return new CRESession(string.IsNullOrEmpty(folder) ? Directory.GetCurrentDirectory() : folder);
        }
    }

    public class CRESession
    {
        public CRESession(string companyDataFolder)
        {
            CompanyDataFolder = companyDataFolder;
        }

        public string CompanyDataFolder { get; private set; }
    }
}
