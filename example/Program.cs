/*
 * Drives CanadianEFT through the host's EFT file task from the command line. It checks the
 * settings, reads the stored file creation number, runs the date, path and lock checks, then
 * writes the header, one detail record per payments line, and the footer. The new number is stored
 * only after the file is closed, and the file is deleted if that step fails. Exit code 0 means the
 * file was written, 1 a failed step, 2 too few arguments.
 */
using System;
using System.Globalization;
using System.IO;
using Sage.Business.CRE.ElectronicFundsTransfer;
using Sage.Data.CRE;
using Sage.IO;

namespace CanadianEFTExample
{
    /// <summary>
    /// Plays the host program's "create EFT file" task: it hands the settings to CanadianEFT and
    /// calls its checks and writers in the host's order.
    /// Arguments: settings file, payments file, output file name, date funds available
    /// (yyyy-MM-dd), and optionally a file creation number.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.Error.WriteLine("usage: Example settings-file payments-file output-file yyyy-MM-dd [file-creation-number]");
                return 2;
            }
            var fundsAvailable = DateTime.ParseExact(args[3], "yyyy-MM-dd", CultureInfo.InvariantCulture);
            var creationDate = DateTime.Today;
            string error;

            using (var eft = new CanadianEFT())
            {
                var settings = new EFTSettings(args[0]);
                eft.ElectronicFilePathText = "EFT";
                eft.SettingsLocationText = "company EFT settings";
                eft.SetEFTSettings(settings);
                // The data centre is passed as text padded to five digits by "0000#": 120 becomes
                // "00120" and 86900 stays "86900". The stored file creation number is kept
                // separately for each such text.
                eft.SetDestinationDataCentre(settings.DestinationDataCentre.ToString("0000#"));
                if (!eft.ValidateCompanyEFTSettings(out error))
                    return Fail(error);

                double original, prefill;
                eft.GetFileCreationNumberOriginalAndPrefill(out original, out prefill);
                // Prefill is the stored number plus one, so a stored 41 gives 42 unless a number
                // is given on the command line.
                int fileCreationNumber = (int)prefill;
                if (args.Length > 4)
                {
                    fileCreationNumber = int.Parse(args[4], CultureInfo.InvariantCulture);
                    // A given number that does not follow the stored one only warns; the run goes
                    // on with it.
                    if (!eft.ValidateFileCreationNumberIncrementByOne(fileCreationNumber, out error))
                        Console.WriteLine("Warning: " + error);
                }
                // The checks short-circuit, so error holds the message of the first one that
                // failed. The lock is tested and taken before the number read above is compared
                // again with the store.
                if (!eft.ValidateDates(fundsAvailable, creationDate, out error)
                    || !eft.ValidatePath(args[2], out error)
                    || !eft.TestLockFileCreationNumber(out error)
                    || !eft.LockFileCreationNumber(out error)
                    || !eft.ValidateFileCreationNumberOriginalValueSame(original, out error))
                    return Fail(error);

                eft.InitForWritingFile(fileCreationNumber, fundsAvailable, creationDate);
                if (!eft.OpenEFTFile(args[2], false))
                    return Fail("The EFT file could not be created. " + eft.GetLongErrorMessage());
                eft.WriteHeader();
                // Each line holds id, name, amount in dollars, institution, routing number,
                // account and transaction type, separated by commas. A rejected payment is
                // reported and left out of the file.
                foreach (var line in File.ReadAllLines(args[1]))
                {
                    var p = line.Split(',');
                    if (!eft.WriteDetailRecord(p[0], p[1], double.Parse(p[2], CultureInfo.InvariantCulture), uint.Parse(p[3]), uint.Parse(p[4]), p[5], ushort.Parse(p[6])))
                        Console.WriteLine("Rejected: " + line + " (" + eft.GetShortErrorMessage() + ")");
                }
                eft.WriteFooter();
                eft.CloseEFTFile();
                // The stored number must still be the one read before writing. If it has changed
                // or cannot be saved, the written file is removed, so no file remains without its
                // number recorded.
                if (!eft.ValidateFileCreationNumberOriginalValueSame(out error)
                    || !eft.UpdateFileCreationNumber(fileCreationNumber, out error))
                {
                    eft.DeleteEFTFile();
                    return Fail(error);
                }
                eft.UnlockFileCreationNumber(out error);

                // A bare name such as EFT001.txt is shown joined to the company data folder; a
                // fully qualified path is shown as given.
                var written = PathUtils.IsPath(args[2]) ? args[2] : PathUtils.Combine(CRESessionFactory.GetCRESession().CompanyDataFolder, args[2]);
                Console.WriteLine("EFT file written: " + written);
                Console.WriteLine("File creation number: " + fileCreationNumber);
                Console.WriteLine("Number of payments: " + eft.GetTotalNumberOfPayments());
                Console.WriteLine("Total value of payments (cents): " + eft.GetTotalValueOfPayments());
            }
            return 0;
        }

        private static int Fail(string message)
        {
            Console.Error.WriteLine(message);
            return 1;
        }
    }
}
