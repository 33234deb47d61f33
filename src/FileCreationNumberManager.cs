using System;
using System.Globalization;
using System.IO;
using Sage.Data.CRE;

namespace Sage.CRE300.Accounting
{
    /// <summary>
    /// Keeps the last file creation number sent to the bank, one for each destination data
    /// centre, in a file in the company data folder. A lock file opened with no sharing guards
    /// the number across instances and processes; the operating system lets it go when the
    /// process ends.
    /// </summary>
    public class FileCreationNumberManager : IDisposable
    {
        private FileStream _lock;

        public string DestinationDataCentre { get; set; }
        public double OriginalFileCreationNumber { get; set; }

        public void GetFileCreationNumberOriginalAndPrefill(out double originalValue, out double prefillValue)
        {
            originalValue = ReadNumber();
            prefillValue = originalValue + 1;
            OriginalFileCreationNumber = originalValue;
        }

        public bool IsOriginalValueSame()
        {
            return IsOriginalValueSame(OriginalFileCreationNumber);
        }

        public bool IsOriginalValueSame(double value)
        {
            return ReadNumber() == value;
        }

        public bool IsIncrementByOne(int fileCreationNumber)
        {
            return fileCreationNumber == ReadNumber() + 1;
        }

        /// <summary>
        /// True when nobody else holds the lock. No lock is kept.
        /// </summary>
        public bool TestLock()
        {
            if (_lock != null)
                return true;
            if (!Lock())
                return false;
            return Unlock();
        }

        public bool Lock()
        {
            if (_lock != null)
                return true;
            try
            {
                _lock = new FileStream(StorePath(".lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        public bool Unlock()
        {
            if (_lock == null)
                return false;
            _lock.Dispose();
            _lock = null;
            return true;
        }

        /// <summary>
        /// Stores the number as the data centre's last one. Without this instance's own lock, the
        /// lock is taken for the write, so this fails while another instance holds it.
        /// </summary>
        public bool Update(double fileCreationNumber)
        {
            bool heldLock = _lock != null;
            if (!Lock())
                return false;
            try
            {
                File.WriteAllText(StorePath(".txt"), fileCreationNumber.ToString(CultureInfo.InvariantCulture));
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            finally
            {
                if (!heldLock)
                    Unlock();
            }
        }

        public void Dispose()
        {
            Unlock();
        }

        private double ReadNumber()
        {
            var path = StorePath(".txt");
            return File.Exists(path) ? double.Parse(File.ReadAllText(path), CultureInfo.InvariantCulture) : 0;
        }

        private string StorePath(string extension)
        {
            return Path.Combine(CRESessionFactory.GetCRESession().CompanyDataFolder, "FileCreationNumber." + DestinationDataCentre + extension);
        }
    }
}
