/*
 * Writes EFT files into the test's company data folder and checks them at fixed offsets. It covers
 * the 1464-character records, how payments fill detail records, what the settings options add, and
 * the running totals. A rejected payment is left out of both the file and the totals.
 */
using System;
using System.IO;
using System.Linq;
using Sage.Business.CRE.ElectronicFundsTransfer;
using Xunit;

namespace EFTTests
{
    public class WritingTests : CompanyFolderTest
    {
        private static readonly DateTime Created = new DateTime(2026, 3, 15);

        private static CanadianEFT OpenFile(TestSettings settings)
        {
            var eft = new CanadianEFT();
            eft.SetEFTSettings(settings);
            eft.InitForWritingFile(12, Created.AddDays(2), Created);
            Assert.True(eft.OpenEFTFile("EFT.txt", false));
            Assert.True(eft.WriteHeader());
            return eft;
        }

        [Fact]
        public void SevenPaymentsMakeHeaderTwoDetailLinesAndFooter()
        {
            using var eft = OpenFile(new TestSettings { IncludeOptionalHardReturn = true });
            for (int i = 1; i <= 7; i++)
                Assert.True(eft.WriteDetailRecord("R" + i, "Payee " + i, i * 10.25, 3, 10042, "98765" + i, 0));
            Assert.True(eft.WriteFooter());
            eft.CloseEFTFile();

            var lines = File.ReadAllText(Path.Combine(Folder, "EFT.txt")).Split("\r\n");
            // Each of the four records ends in CR LF, so splitting leaves an empty fifth piece.
            Assert.Equal(5, lines.Length);
            Assert.Equal("", lines[4]);
            Assert.All(lines.Take(4), line => Assert.Equal(1464, line.Length));
            // The count after each type letter includes the header, so the two detail records are
            // 2 and 3.
            Assert.Equal(new[] { "A000000001", "C000000002", "C000000003", "Z000000004" }, lines.Take(4).Select(l => l.Substring(0, 10)));
            // After the count come the originator ID, creation number 12 as 0012, the creation
            // date as 0, two-digit year and day of year 074, then the data centre.
            Assert.Equal("0123456789" + "0012" + "026074" + "86900", lines[0].Substring(10, 25));
            // First segment: type, amount in cents, funds date, institution and routing, account.
            Assert.Equal("01234567890012" + "200" + "0000001025" + "026076" + "000310042" + "987651      ", lines[1].Substring(10, 54));
            // The seventh payment, 7 × 10.25 = 71.75, opens the second detail record. After a
            // 24-character prefix come six 240-character segments, so its amount sits at 24 + 3
            // and the blank rest starts at 264.
            Assert.Equal("0000007175", lines[2].Substring(27, 10));
            Assert.Equal(new string(' ', 1200), lines[2].Substring(264));
            // Footer: credit total 287.00 in cents, then the number of credits.
            Assert.Equal("00000000028700" + "00000007", lines[3].Substring(46, 22));
            // The total is 10.25 × (1 + … + 7) = 10.25 × 28 = 287.00, counted in cents.
            Assert.Equal(7, eft.GetTotalNumberOfPayments());
            Assert.Equal(28700, eft.GetTotalValueOfPayments());
        }

        [Fact]
        public void OptionsShapeTheRecordsAndRejectedPaymentsAreLeftOut()
        {
            var settings = new TestSettings { IncludeItemTrace = true, SettlementInstitutionID = 4, SettlementBranchRoutingNumber = 56789, SettlementAccountNumber = 1 };
            using var eft = OpenFile(settings);
            Assert.False(eft.WriteDetailRecord("R1", "Payee", 5, 3, 10042, "", 0));
            Assert.Equal("Missing bank account number", eft.GetShortErrorMessage());
            Assert.True(eft.WriteDetailRecord("R2", "Payee", 5, 3, 10042, "77", 0));
            eft.WriteFooter();
            // A path check while the file is open leaves it, and the instance's hold on it, alone.
            Assert.False(eft.ValidatePath("EFT.txt", out _));
            Assert.True(eft.ValidatePath("Other.txt", out _));
            eft.CloseEFTFile();

            var file = File.ReadAllText(Path.Combine(Folder, "EFT.txt"));
            // Without the hard return option, the file is three records back to back with no line
            // breaks.
            Assert.Equal(3 * 1464, file.Length);
            Assert.Equal("0001" + "01" + "0004" + "56789", file.Substring(58 + 1190, 15));
            var detail = file.Substring(1464, 1464);
            // With item trace on, the field after the first segment's account holds a trace that
            // includes the data centre 86900 and the creation number 0012.
            Assert.Equal("8690" + "86900" + "0012" + "5678" + "00001", detail.Substring(64, 22));
            Assert.Equal("01", detail.Substring(251, 2));
            // The footer counts only the accepted 5.00, as 500 cents and one credit.
            Assert.Equal("00000000000500" + "00000001", file.Substring(2 * 1464 + 46, 22));
            Assert.Equal(1, eft.GetTotalNumberOfPayments());

            Assert.True(eft.DeleteEFTFile());
            Assert.False(File.Exists(Path.Combine(Folder, "EFT.txt")));
        }
    }
}
