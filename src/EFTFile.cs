using System.IO;
using System.Text;

namespace Sage.Business.CRE.ElectronicFundsTransfer
{
    /// <summary>
    /// The EFT file on disk, written one record at a time, one byte a character.
    /// </summary>
    public class EFTFile
    {
        private readonly string _fileName;
        private FileStream _stream;

        public EFTFile(string fileName)
        {
            _fileName = fileName;
        }

        /// <summary>
        /// Creates the file, or empties one that exists, and opens it for writing. While it is
        /// open, no other stream can open it.
        /// </summary>
        public bool CreateFile()
        {
            _stream = new FileStream(_fileName, FileMode.Create, FileAccess.Write, FileShare.None);
            return _stream.CanWrite;
        }

        /// <summary>
        /// Writes the record, followed by CR LF when hardReturn is true.
        /// </summary>
        public void WriteEFTRecord(string record, bool hardReturn)
        {
            var bytes = Encoding.Latin1.GetBytes(hardReturn ? record + "\r\n" : record);
            _stream.Write(bytes, 0, bytes.Length);
        }

        public void CloseEFTFile()
        {
            _stream.Dispose();
        }

        public bool DeleteEFTFile()
        {
            File.Delete(_fileName);
            return !File.Exists(_fileName);
        }
    }
}
