/*
 * Tests the checks CanadianEFT runs before writing: company settings rejected one problem at a
 * time with a short and a long message, the window for the funds date around the creation date,
 * and where a bare output file name is looked up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Sage.Business.CRE.ElectronicFundsTransfer;
using Xunit;

namespace EFTTests
{
    public class ChecksTests : CompanyFolderTest
    {
        [Fact]
        public void CompanyEFTSettingsAreCheckedOneProblemAtATime()
        {
            // Each case breaks one setting of otherwise valid TestSettings: a five-character
            // originator ID, a data centre of 0 or 123456, or returns or settlement values set
            // only in part. Others use a four-digit institution (1000) or a six-digit routing
            // number (123456), while 1 and 12345 pass.
            var cases = new List<(Action<TestSettings> change, string shortMessage)>
            {
                (s => s.OriginatorsID = "12345", "Invalid EFT Originator ID"),
                (s => s.DestinationDataCentre = 123456, "Invalid Dest Data Centre"),
                (s => s.DestinationDataCentre = 0, "Invalid Dest Data Centre"),
                (s => s.ReturnsInstitutionID = 1, "All returns need value"),
                (s => s.SettlementAccountNumber = 1, "All settlement need value"),
                (s => { s.ReturnsInstitutionID = 1000; s.ReturnsBranchRoutingNumber = 12345; s.ReturnsAccountNumber = "77"; }, "Returns Institution ID"),
                (s => { s.ReturnsInstitutionID = 1; s.ReturnsBranchRoutingNumber = 123456; s.ReturnsAccountNumber = "77"; }, "Returns Routing Number"),
                (s => { s.SettlementInstitutionID = 1000; s.SettlementBranchRoutingNumber = 12345; s.SettlementAccountNumber = 1; }, "Settlement Institution ID"),
                (s => { s.SettlementInstitutionID = 1; s.SettlementBranchRoutingNumber = 123456; s.SettlementAccountNumber = 1; }, "Settlement Routing Number"),
            };
            string error;
            foreach (var (change, shortMessage) in cases)
            {
                var settings = new TestSettings();
                change(settings);
                // A new instance per case carries no error over from the case before.
                // SettingsLocationText ends the long message, hence "in the EFT settings."
                using var eft = new CanadianEFT { SettingsLocationText = "EFT settings" };
                eft.SetEFTSettings(settings);
                Assert.False(eft.ValidateCompanyEFTSettings(out error));
                Assert.Equal(shortMessage, eft.GetShortErrorMessage());
                Assert.EndsWith("in the EFT settings.", error);
            }

            using var valid = new CanadianEFT();
            // A three-digit data centre, 120, passes, and success leaves error empty rather than
            // null.
            valid.SetEFTSettings(new TestSettings { DestinationDataCentre = 120 });
            Assert.True(valid.ValidateCompanyEFTSettings(out error));
            Assert.Equal("", error);
        }

        [Fact]
        public void FundsDateMustFallFromThirtyDaysBeforeToFourteenDaysAfterCreation()
        {
            using var eft = new CanadianEFT();
            // Creation at 10:00 makes the limits exact to the second: 14 days after and 30 days
            // before both pass, and one second beyond either fails.
            var created = new DateTime(2026, 3, 15, 10, 0, 0);
            string error;
            Assert.True(eft.ValidateDates(created.AddDays(14), created, out error));
            Assert.False(eft.ValidateDates(created.AddDays(14).AddSeconds(1), created, out error));
            Assert.Contains("fourteen days after", error);
            Assert.True(eft.ValidateDates(created.AddDays(-30), created, out error));
            Assert.False(eft.ValidateDates(created.AddDays(-30).AddSeconds(-1), created, out error));
            Assert.Contains("thirty days prior", error);
        }

        [Fact]
        public void BareFileNameIsCheckedInTheCompanyDataFolder()
        {
            using var eft = new CanadianEFT { ElectronicFilePathText = "EFT" };
            string error;
            // The bare name is checked in the company data folder without creating any file there.
            Assert.True(eft.ValidatePath("EFT001.txt", out error));
            Assert.Empty(Directory.GetFiles(Folder));

            // Once the folder does not exist, the bare name fails, while a fully qualified path is
            // not resolved against the folder.
            Environment.SetEnvironmentVariable("COMPANY_DATA_FOLDER", Path.Combine(Folder, "missing"));
            Assert.False(eft.ValidatePath("EFT001.txt", out error));
            Assert.Equal("The path or file name for the EFT file is not valid.", error);
            Assert.True(eft.ValidatePath(Path.Combine(Folder, "EFT001.txt"), out error));
        }
    }
}
