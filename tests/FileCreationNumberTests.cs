/*
 * Tests the stored file creation number through CanadianEFT. The number outlives the instance that
 * saved it and is kept apart for each data centre. It is seen as changed when another instance
 * saves. A lock held by one instance shuts out another until it is released or disposed.
 */
using Sage.Business.CRE.ElectronicFundsTransfer;
using Xunit;

namespace EFTTests
{
    public class FileCreationNumberTests : CompanyFolderTest
    {
        /// <summary>
        /// Only the data centre is set, since the stored number is looked up by that text.
        /// </summary>
        private static CanadianEFT ForDataCentre(string destDataCentre)
        {
            var eft = new CanadianEFT();
            eft.SetDestinationDataCentre(destDataCentre);
            return eft;
        }

        [Fact]
        public void StoredNumberPrefillsTheNextOneForItsDataCentre()
        {
            string error;
            using (var first = ForDataCentre("86900"))
                Assert.True(first.UpdateFileCreationNumber(41, out error));

            using var eft = ForDataCentre("86900");
            eft.GetFileCreationNumberOriginalAndPrefill(out double original, out double prefill);
            // A stored 41 reads back as original 41 with prefill 42. A value of 43 would skip a
            // number and only brings a warning.
            Assert.Equal((41.0, 42.0), (original, prefill));
            Assert.True(eft.ValidateFileCreationNumberIncrementByOne(42, out error));
            Assert.False(eft.ValidateFileCreationNumberIncrementByOne(43, out error));
            Assert.StartsWith("The file creation number may be rejected", error);

            using var other = ForDataCentre("00120");
            other.GetFileCreationNumberOriginalAndPrefill(out original, out prefill);
            // A data centre with nothing stored reads 0, so its prefill is 1.
            Assert.Equal((0.0, 1.0), (original, prefill));
        }

        [Fact]
        public void NumberChangedByAnotherInstanceIsNoticed()
        {
            string error;
            using var eft = ForDataCentre("86900");
            eft.GetFileCreationNumberOriginalAndPrefill(out double original, out _);
            Assert.True(eft.ValidateFileCreationNumberOriginalValueSame(original, out error));
            Assert.True(eft.ValidateFileCreationNumberOriginalValueSame(out error));

            // This instance holds no lock, so its update takes the lock just for the write and
            // succeeds.
            using (var other = ForDataCentre("86900"))
                Assert.True(other.UpdateFileCreationNumber(5, out error));

            // The store now holds 5, not the original read before, so both overloads fail.
            Assert.False(eft.ValidateFileCreationNumberOriginalValueSame(out error));
            Assert.Contains("changed by another process", error);
            Assert.False(eft.ValidateFileCreationNumberOriginalValueSame(original, out error));
        }

        [Fact]
        public void LockHeldByOneInstanceShutsOutAnother()
        {
            string error;
            using var holder = ForDataCentre("86900");
            using var other = ForDataCentre("86900");
            Assert.True(holder.LockFileCreationNumber(out error));
            Assert.False(other.TestLockFileCreationNumber(out error));
            Assert.False(other.LockFileCreationNumber(out error));
            Assert.Equal("The last file creation number is locked.  Please try again later.", error);
            // The holder's lock also blocks the other instance's update, while the holder can
            // update under its own lock.
            Assert.False(other.UpdateFileCreationNumber(2, out error));
            Assert.True(holder.UpdateFileCreationNumber(1, out error));

            Assert.True(holder.UnlockFileCreationNumber(out error));
            // TestLock leaves no lock behind, so Lock right after it still succeeds. Disposing
            // other frees its lock for holder.
            Assert.True(other.TestLockFileCreationNumber(out error));
            Assert.True(other.LockFileCreationNumber(out error));
            other.Dispose();
            Assert.True(holder.LockFileCreationNumber(out error));
        }
    }
}
