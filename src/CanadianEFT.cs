/*
 * Writes a Canadian EFT credit file as fixed-width text: one header record, deposit records that
 * pack up to six payment segments each, and a footer with totals and a record count. Callers set
 * the settings with SetEFTSettings, then call InitForWritingFile, OpenEFTFile with closeFile
 * false, WriteHeader, WriteDetailRecord once per payment, WriteFooter and CloseEFTFile, in that
 * order, because each step reads fields an earlier one sets. Between these calls the code carries
 * state in _logicalRecordCount, the credit totals and the pending _depositData. File creation
 * number checks, locking and updating are passed through to a FileCreationNumberManager, and
 * failures come back as message strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using Sage.IO;
using Sage.Data.CRE;
using Sage.Business.CRE.CommFinInterfaces;
using Sage.CRE300.Accounting;

namespace Sage.Business.CRE.ElectronicFundsTransfer
{
    /// <summary>
    /// The class is COM-visible and generates no class interface, so COM clients use it through the
    /// interfaces it implements, such as ICanadianEFT. Each instance holds the state of one file
    /// being written.
    /// </summary>
    [ProgId("CanadianEFT")]
    [GuidAttribute("1A5496B5-D4FD-4B9B-A41B-CCD59FE8648B"),
     ComVisible(true),
     ClassInterface(ClassInterfaceType.None)]
    public class CanadianEFT : ICanadianEFT, IDisposable
    {
        /// <summary>
        /// Display name used in the invalid-path message from ValidatePath.
        /// </summary>
        public string ElectronicFilePathText { get; set;}
        /// <summary>
        /// Wording placed in every settings error message to tell the user where to correct the
        /// value. IsValidCompanyEFTSettings reads it each time it runs.
        /// </summary>
        public string SettingsLocationText { get; set; }

        /// <summary>
        /// Passes the value only to the file creation number manager. The data centre written into
        /// the file comes from the settings through LoadEFTSettings, not from this call.
        /// </summary>
        public void SetDestinationDataCentre(string destDataCentre)
        {
            _fcnm.DestinationDataCentre = destDataCentre;
        }

        public void GetFileCreationNumberOriginalAndPrefill(out double originalValue, out double prefillValue)
        {
            _fcnm.GetFileCreationNumberOriginalAndPrefill(out originalValue, out prefillValue);
        }

        /// <summary>
        /// Accepts a funds-available date from 30 days before to 14 days after the creation date,
        /// with both ends included, and the comparison includes the time of day. For example, the
        /// creation date plus 15 days fails the first test, and the creation date minus 31 days
        /// fails the second.
        /// </summary>
        public bool ValidateDates(DateTime dateFundsAvailable, DateTime fileCreationDate, out string errorMessage)
        {
            errorMessage = "";
            if (dateFundsAvailable > fileCreationDate.AddDays(14))
            {
                errorMessage = "The date funds available must be no later than fourteen days after the file creation date.";
                return false;
            }

            if (dateFundsAvailable < fileCreationDate.AddDays(-30))
            {
                errorMessage = "The date funds available cannot be more than thirty days prior to the file creation date.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Probes the path by creating, closing and deleting a throwaway file through OpenEFTFile
        /// with closeFile true. A name that is not already a path is first resolved against the
        /// company data folder, and any exception during the probe counts as invalid.
        /// </summary>
        public bool ValidatePath(string filePath, out string errorMessage)
        {
            errorMessage = "";
            if (!OpenEFTFile(filePath, true))
            {
                errorMessage = "The path or file name for the " + ElectronicFilePathText + " file is not valid.";
                return false;
            }
            return true;
        }

        /// <summary>
        /// A false result is a warning rather than a hard stop: the message ends with a question so
        /// the caller can let the user continue.
        /// </summary>
        public bool ValidateFileCreationNumberIncrementByOne(int fileCreationNumber, out string errorMessage)
        {
            errorMessage = string.Empty;
            if (!_fcnm.IsIncrementByOne(fileCreationNumber))
            {
                errorMessage = "The file creation number may be rejected by your bank. The number must increment by one from the last file submitted to the bank." + CrtLnf + CrtLnf +
                               "Do you want to continue creating the EFT file with this file creation number?";
                return false;
            }
            return true;
        }

        public bool ValidateFileCreationNumberOriginalValueSame(out string errorMessage)
        {
            errorMessage = string.Empty;
            if (!_fcnm.IsOriginalValueSame())
            {
                errorMessage = "The last file creation number in the database has been changed by another process.  The currently selected file creation number may be incorrect.  You can cancel and restart the tasks so that the file creation number is re-prefilled." + CrtLnf + CrtLnf +
                               "Do you want to continue creating the EFT file with this file creation number?";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stores the given value as the manager's original number before comparing. Unlike the
        /// parameterless overload, its message asks no continue question.
        /// </summary>
        public bool ValidateFileCreationNumberOriginalValueSame(double originalValue, out string errorMessage)
        {
            errorMessage = string.Empty;
            _fcnm.OriginalFileCreationNumber = originalValue;
            if (!_fcnm.IsOriginalValueSame(originalValue))
            {
                errorMessage = "The last file creation number in the database has been changed by another process.";
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Reloads the settings and runs every settings rule. On failure it returns the long
        /// message, and GetShortErrorMessage then holds the short label.
        /// </summary>
        public bool ValidateCompanyEFTSettings(out string errorMessage)
        {
            errorMessage = string.Empty;
            if (!IsValidCompanyEFTSettings())
            {
                errorMessage = _longErrorMessage;
                return false;
            }
            return true;
        }

        public bool TestLockFileCreationNumber(out string errorMessage)
        {
            errorMessage = string.Empty;
            if (!_fcnm.TestLock())
            {
                errorMessage = "The last file creation number is locked.  Please try again later.";
                return false;
            }
            return true;
        }

        public bool LockFileCreationNumber(out string errorMessage)
        {
            errorMessage = string.Empty;
            if (!_fcnm.Lock())
            {
                errorMessage = "The last file creation number is locked.  Please try again later.";
                return false;
            }
            return true;
        }

        public bool UnlockFileCreationNumber(out string errorMessage)
        {
            errorMessage = string.Empty;
            if (!_fcnm.Unlock())
            {
                errorMessage = "The last file creation number cannot be unlocked.";
                return false;
            }
            return true;
        }

        public bool UpdateFileCreationNumber(double fileCreationNumber, out string errorMessage)
        {
            errorMessage = string.Empty;
            if (!_fcnm.Update(fileCreationNumber))
            {
                errorMessage = "The last file creation number cannot be updated.";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Must run before OpenEFTFile, because _CreateEFTFile builds the header date from
        /// _FileCreationDate. Each date becomes six characters: '0', the last two year digits and
        /// the day of the year padded to three digits, so day 45 of a year ending in 25 gives
        /// 025045. Resetting the state to NoFile makes a later CloseEFTFile do nothing until a new
        /// file is opened.
        /// </summary>
        public void InitForWritingFile(int fileCreationNumber, DateTime fundsAvailableDate, DateTime fileCreationDate)
        {
            _FileCreationDate = fileCreationDate;
            _DateFundsAvailable = "0" + fundsAvailableDate.Year.ToString().Substring(2) + fundsAvailableDate.DayOfYear.ToString("00#");
            _FileCreationNumber = fileCreationNumber;
            _eftFileState = EFTFileState.NoFile;
        }

        /// <summary>
        /// Loads the settings at once; LoadEFTSettings calls Load again on every settings check.
        /// </summary>
        public void SetEFTSettings(ICanadianEFTSettings eftSettings)
        {
            _eftSettings = eftSettings;
            _eftSettings.Load();
        }
        /// <summary>
        /// With closeFile true, it only tests that the file can be created and leaves no file or
        /// state behind. With false, it keeps the file open for writing, moves the state to
        /// CreatedAndOpen, and first runs the company settings checks, so invalid settings make it
        /// return false.
        /// </summary>
        public bool OpenEFTFile(string fileName, bool closeFile)
        {
            // Rewrites fileName in place when it is not already a path, so the probe and the real
            // file use the same resolved location.
            if (!ValidatePath(ref fileName))
                return false;
           
            bool fileCreated = false;

            if (closeFile)
            {
                try
                {
                    // The probe uses a local EFTFile, so the _eftFile field and any file already
                    // open are left untouched.
                    var eftFile = new EFTFile(fileName);
                    if (eftFile.CreateFile())
                    {
                        fileCreated = true;
                        eftFile.CloseEFTFile();
                        eftFile.DeleteEFTFile();
                    }
                }
                catch
                {
                }
            }
            else
            {
                // The state is reset first so that a failed create leaves NoFile rather than a
                // stale open state.
                _eftFileState = EFTFileState.NoFile;
                fileCreated = _CreateEFTFile(fileName);
                if (fileCreated)
                {
                    _eftFileState = EFTFileState.CreatedAndOpen;
                }
            }
            return fileCreated;
        }

        /// <summary>
        /// Starts a new file: counters, totals and the assembler are reset here, so each opened
        /// file needs its header written before any detail record. The header always carries record
        /// count 1, and afterwards the counter is 2, so the first deposit record is numbered
        /// 000000002.
        /// </summary>
        public bool WriteHeader()
        {
            _logicalRecordCount = 1;
            _totalValueofCreditTransactions = 0;
            _totalNumberCreditTransactions = 0;
            _assembler = new Assembler();

            // Construct File Header
            var  header  = CreateFileHeader(_strFileCreationDate);
            // Manufacture A Record
            var lineHeader = _assembler.GenerateRecordFile(Assembler.eRecordType.FileHeader, header);
            // Write to the file
            _eftFile.WriteEFTRecord(lineHeader, _HardReturn);
            _logicalRecordCount++;
            return true;
        }

        /// <summary>
        /// Copies the arguments into fields that _ValidateRecipientInfo and CreateEFTEntryDetail
        /// read. When validation fails, nothing is added to the totals and GetShortErrorMessage
        /// gives the reason. The double amount is cast to decimal before it is summed and
        /// formatted.
        /// </summary>
        public bool WriteDetailRecord(string recipientID, string recipientName, double depositAmount, uint institutionID, uint branchRoutingNumber, string bankAccountNumber, ushort transactionType)
        {
            _recipientID = recipientID;
            _recipientName = recipientName;
            _depositAmount = (decimal)depositAmount;
            _institutionID = institutionID;
            _branchRoutingNumber = branchRoutingNumber;
            _bankAccountNumber = bankAccountNumber;
            _transactionType = transactionType;
            if (!_ValidateRecipientInfo())
            {
                return false;
            }
            return CreateEFTEntryDetail();
        }

        /// <summary>
        /// Flushes the pending deposit record, padded with blank segments to six, and then writes
        /// the footer. For example, seven payments give one full record written during the run and
        /// one record written here with one real and five blank segments. The footer count is then
        /// 4, covering the header, the two deposit records and the footer itself.
        /// </summary>
        public bool WriteFooter()
        {
            //Pad the pending record to six segments and write it
            if (_depositData != null)
            {
                int segmentCount = _depositData.DepositDataSegments.Count;
                for (int i = segmentCount; i < 6; i++)
                {
                    AddBlankSegment(ref _depositData);
                }
                _WriteDetailRecord(_depositData);
                _logicalRecordCount++;
                _depositSegments.Clear();
                _depositData = null;
            }

                // Construct File Footer
                var footer = CreateFileFooter();

                // Manufacture
                var lineFooter = _assembler.GenerateRecordFile(Assembler.eRecordType.FileFooter, footer);

                // The footer uses the _assembler created in WriteHeader, so WriteHeader must have
                // run on this instance.
                _eftFile.WriteEFTRecord(lineFooter, _HardReturn);
                return true;
        }

        /// <summary>
        /// The long form is the multi-line guidance from the settings checks. The short form is a
        /// brief label that the recipient checks also set.
        /// </summary>
        public string GetLongErrorMessage()
        {
            return _longErrorMessage;
        }

        public string GetShortErrorMessage()
        {
            return _shortErrorMessage;
        }

        /// <summary>
        /// Closes only an open file, so a repeated call, or a call with no file, does nothing.
        /// </summary>
        public void CloseEFTFile()
        {
            if (_eftFileState == EFTFileState.CreatedAndOpen)
            {
                _eftFile.CloseEFTFile();
                _eftFileState = EFTFileState.CreatedAndClosed;
            }
        }

        /// <summary>
        /// Returns true when there is no file to delete. The state returns to NoFile only when the
        /// delete succeeds, so a failed delete can be tried again.
        /// </summary>
        public bool DeleteEFTFile()
        {
            bool success = true;
            CloseEFTFile();
            if (_eftFileState == EFTFileState.CreatedAndClosed)
            {
                success = _eftFile.DeleteEFTFile();
                if (success)
                {
                    _eftFileState = EFTFileState.NoFile;
                }
            }
            return success;
        }

        public double GetTotalNumberOfPayments()
        {
            return _totalNumberCreditTransactions;
        }

        /// <summary>
        /// The total is kept as decimal dollars and returned here in cents as a double, so 1234.50
        /// becomes 123450.
        /// </summary>
        public double GetTotalValueOfPayments()
        {
            return (double)_totalValueofCreditTransactions * 100.0;
        }

        /// <summary>
        /// The original-value check runs first, and a changed number is reported as a soft warning
        /// the user may override. A lock failure is reported as a hard error.
        /// </summary>
        private bool _ValidateFileCreationNumber(int fileCreationNumber, out string errorMessage, out bool isSoftWarning)
        {
            isSoftWarning = false;
            errorMessage = "";
            if (!_fcnm.IsOriginalValueSame())
            {
                errorMessage = "File creation number has changed.";
                isSoftWarning = true;
                return false;
            }
            if (!_fcnm.TestLock())
            {
                errorMessage = "Problem locking file creation number.";
                isSoftWarning = false;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks run in this order, and the first failure sets only _shortErrorMessage. An empty
        /// recipient ID or name, a zero institution or routing number, or an empty account number
        /// fails. A transaction type from 1 to 99 fails, while 0 passes (it is replaced later by
        /// the default), and so does 100 or more. On success the long message is set to the current
        /// short one.
        /// </summary>
        private bool _ValidateRecipientInfo()
        {
            if (_recipientID == string.Empty)
            {
                _shortErrorMessage = "Missing recipient ID";
                return false;
            }
            if (_recipientName == string.Empty)
            {
                _shortErrorMessage = "Missing recipient name";
                return false;
            }
            if (_institutionID == 0)
            {
                _shortErrorMessage = "Missing institution ID number";
                return false;
            }
            if (_branchRoutingNumber == 0)
            {
                _shortErrorMessage = "Missing branch routing number";
                return false;
            }
            if (string.IsNullOrEmpty(_bankAccountNumber))
            {
                _shortErrorMessage = "Missing bank account number";
                return false;
            }
            if (_transactionType < 100 && _transactionType > 0)
            {
                _shortErrorMessage = "Invalid transaction type";
                return false;
            }
            _longErrorMessage = _shortErrorMessage;

            return true;
        }

        /// <summary>
        /// Names that PathUtils.IsPath accepts are left as they are. Any other name gets a leading
        /// separator if it lacks one and is joined to the session's company data folder. This
        /// overload always returns true.
        /// </summary>
        private bool ValidatePath(ref string fileName)
        {
            if (PathUtils.IsPath(fileName))
                return true;

            if (!PathUtils.HasLeadingSeparator(fileName))
                PathUtils.AddLeadingSeparator(ref fileName);

            var session = CRESessionFactory.GetCRESession();
            fileName = PathUtils.Combine(session.CompanyDataFolder, fileName);
            return true;
        }

        /// <summary>
        /// Validates the settings first, so an invalid configuration never produces a file. It also
        /// builds the header creation date, in the same six-character form as the funds date, from
        /// the value InitForWritingFile stored. An empty name, or any exception while creating the
        /// file, returns false.
        /// </summary>
        private bool _CreateEFTFile(string fileName)
        {
            if (!IsValidCompanyEFTSettings())
                return false;
            _strFileCreationDate = "0" + _FileCreationDate.Year.ToString().Substring(2) + _FileCreationDate.DayOfYear.ToString("00#");
            if (fileName.Length > 0)
            {
                try
                {
                    _eftFile = new EFTFile(fileName);
                    if (_eftFile != null)
                    {
                        if (_eftFile.CreateFile())
                            return true;
                    }
                }
                catch
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Copies the settings into formatted strings that the checks and the writers read. A
        /// returns or settlement ID or routing number of zero becomes an empty string, which the
        /// validation treats as not entered. Institution IDs are padded to at least three digits,
        /// and routing numbers and the data centre to at least five, so 12 becomes 00012.
        /// </summary>
        private void LoadEFTSettings()
        {
            _eftSettings.Load();
            _CompanyName = _eftSettings.CompanyName;
            _OriginatorsID = _eftSettings.OriginatorsID;
            _DestinationDataCenter = _eftSettings.DestinationDataCentre.ToString("0000#");
            _InstitutionalIDForReturns = _eftSettings.ReturnsInstitutionID == 0 ? "" : _eftSettings.ReturnsInstitutionID.ToString("00#");
            _RoutingNumberForReturns = _eftSettings.ReturnsBranchRoutingNumber == 0 ? "" : _eftSettings.ReturnsBranchRoutingNumber.ToString("0000#");
            _AccountNumberForReturns = _eftSettings.ReturnsAccountNumber;
            if (_AccountNumberForReturns.Length > 0)
            {
                // An empty returns account stays empty, so the all-or-none check below still sees
                // it as missing.
                _AccountNumberForReturns = EFTString.Str_Pad_Wrd(_AccountNumberForReturns, 12, true);
            }
            _SettlementInstitutionID = _eftSettings.SettlementInstitutionID == 0 ? "" : _eftSettings.SettlementInstitutionID.ToString("00#");
            _SettlementRoutingNumber = _eftSettings.SettlementBranchRoutingNumber == 0 ? "" : _eftSettings.SettlementBranchRoutingNumber.ToString("0000#");
            _SettlementAccountIndicator = _eftSettings.SettlementAccountNumber;
            _RequireItemTraceNumber = _eftSettings.IncludeItemTrace;
            _HardReturn = _eftSettings.IncludeOptionalHardReturn;
        }
        /// <summary>
        /// Loads the settings, then stops at the first failing rule, setting a long message that
        /// names SettingsLocationText and a short label. The rules in order: an originator ID of
        /// exactly 10 characters after trimming; a five-digit data centre that is not zero; returns
        /// fields all or none; settlement fields all or none; then the exact lengths of whichever
        /// returns and settlement IDs and routing numbers are present.
        /// </summary>
        private bool IsValidCompanyEFTSettings()
        {
            _shortErrorMessage = string.Empty;
            _longErrorMessage = string.Empty;
            string settingsLocation = SettingsLocationText;
            LoadEFTSettings();
            if (_OriginatorsID.Trim().Length != 10)
            {
                _longErrorMessage = "The Originator ID number must be 10 digits long." + CrtLnf + CrtLnf + 
                                     @"Enter or correct the Originator ID number in the " + settingsLocation + ".";
                _shortErrorMessage = "Invalid EFT Originator ID";
                return false;
            }
            if (_DestinationDataCenter.Trim().Length != 5 || EFTString.Str_Not_Ins(0, _DestinationDataCenter, "0123456789"))
            {
                _longErrorMessage = "The Destination Data Centre must be five digits." + CrtLnf + CrtLnf +
                                   @"Enter or correct the Destination Data Centre in the " + settingsLocation + ".";
                _shortErrorMessage = "Invalid Dest Data Centre";
                return false;
            }
            // Reached only after the five-digit check passes. A data centre setting of 0 formats
            // as 00000 and is rejected here.
            if (Convert.ToInt32(_DestinationDataCenter) == 0)
            {
                _longErrorMessage = "The Destination Data Centre is missing." + CrtLnf + CrtLnf +
                                    @"Enter or correct the Destination Data Centre in the " + settingsLocation + ".";
                _shortErrorMessage = "Invalid Dest Data Centre";
                return false;
            }
            string branchRoutingForReturns = "Branch Routing number for Returns";
            string institutionIDForReturns = "Institution ID number for Returns";
            string accountForReturns = "Account number for Returns";
            string branchRoutingForSettlement = "Branch Routing number for Settlement Account";
            string institutionIDForSettlement = "Institution ID number for Settlement Account";
            string accountForSettlement = "Account number for Settlement Account";

            // If any part of the return stuff has anything, then all must.
            bool returnsError = false;
            // Each of these three checks flags an error when its own field is set but another
            // returns field is empty. Together they allow all three fields set or none.
            if (_InstitutionalIDForReturns.Length > 0)
            {
                if ((_RoutingNumberForReturns.Length == 0) || (_AccountNumberForReturns.Length == 0))
                {
                    returnsError = true;
                }
            }
            if (_RoutingNumberForReturns.Length > 0)
            {
                if ( (_InstitutionalIDForReturns.Length == 0) || (_AccountNumberForReturns.Length == 0))
                {
                    returnsError = true;
                }
            }
            if (_AccountNumberForReturns.Length > 0)
            {
                if ((_InstitutionalIDForReturns.Length == 0) || (_RoutingNumberForReturns.Length == 0))
                {
                    returnsError = true;
                }
            }
            if (returnsError)
            {
                _longErrorMessage = @"If " + institutionIDForReturns + ", " + branchRoutingForReturns + " or " + accountForReturns + " has an entry, then all must be entered." + CrtLnf + CrtLnf +
                                    "Enter the missing data in the " + settingsLocation + ".";
                _shortErrorMessage = "All returns need value";
                return false;
            }

            // If any part of the settlement stuff has anything, then all must.
            bool settlementError = false;
            // The same all-or-none rule. The settlement account is an integer here, so zero means
            // not entered.
            if (_SettlementInstitutionID.Length > 0)
            {
                if ((_SettlementRoutingNumber.Length == 0) || (_SettlementAccountIndicator == 0))
                {
                    settlementError = true;
                }
            }
            if (_SettlementRoutingNumber.Length > 0)
            {
                if ((_SettlementInstitutionID.Length == 0) || (_SettlementAccountIndicator == 0))
                {
                    settlementError = true;
                }
            }
            if (_SettlementAccountIndicator > 0)
            {
                if ((_SettlementInstitutionID.Length == 0) || (_SettlementRoutingNumber.Length == 0))
                {
                    settlementError = true;
                }
            }
            if (settlementError)
            {

                _longErrorMessage = @"If " + institutionIDForSettlement + ", " + branchRoutingForSettlement + " or " + accountForSettlement + " has an entry, then all must be entered." + CrtLnf + CrtLnf +
                                    "Enter the missing data in the " + settingsLocation + ".";
                _shortErrorMessage = "All settlement need value";
                return false;
            }

            // Length and digit checks run only for the fields that were entered.
            if (_InstitutionalIDForReturns.Length > 0)
            {
                if ((_InstitutionalIDForReturns.Length != 3) || EFTString.Str_Not_Ins(0, _InstitutionalIDForReturns, "0123456789"))
                {
                    _longErrorMessage = "The " + institutionIDForReturns + " must be three digits." + CrtLnf + CrtLnf +
                                       @"Enter or correct the " + institutionIDForReturns + " in the " + settingsLocation + ".";
                    _shortErrorMessage = "Returns Institution ID";
                    return false;
                }
            }
            if (_RoutingNumberForReturns.Length > 0)
            {
                if ((_RoutingNumberForReturns.Length != 5) || EFTString.Str_Not_Ins(0, _RoutingNumberForReturns, "0123456789"))
                {
                    _longErrorMessage = "The " + branchRoutingForReturns + " must be five digits." + CrtLnf + CrtLnf +
                                       @"Enter or correct the " + branchRoutingForReturns + " in the " + settingsLocation + ".";
                    _shortErrorMessage = "Returns Routing Number";
                    return false;
                }
            }
            if (_SettlementInstitutionID.Length > 0)
            {
                if ((_SettlementInstitutionID.Length != 3) || EFTString.Str_Not_Ins(0, _SettlementInstitutionID, "0123456789"))
                {
                    _longErrorMessage = "The " + institutionIDForSettlement + " must be three digits." + CrtLnf + CrtLnf +
                                       @"Enter or correct the " + institutionIDForSettlement + " in the " + settingsLocation + ".";
                    _shortErrorMessage = "Settlement Institution ID";
                    return false;
                }
            }
            if (_SettlementRoutingNumber.Length > 0)
            {
                if ((_SettlementRoutingNumber.Length != 5) || EFTString.Str_Not_Ins(0, _SettlementRoutingNumber, "0123456789"))
                {
                    _longErrorMessage = "The " + branchRoutingForSettlement + " must be five digits." + CrtLnf + CrtLnf +
                                       @"Enter or correct the " + branchRoutingForSettlement + " in the " + settingsLocation + ".";
                    _shortErrorMessage = "Settlement Routing Number";
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Builds the A record. The creation number is padded to four digits, so 7 gives 0007. Both
        /// filler branches are 1406 characters long; with a settlement account, the filler carries
        /// '0' plus the three-digit institution and five-digit routing number between fixed spaces
        /// and constants.
        /// </summary>
        private FileHeaderMap CreateFileHeader(string creationDate)
        { 
            var header = new FileHeaderMap();

            header.SetData(eFileHeader.LogicalRecordTypeID, "A");
            header.SetData(eFileHeader.LogicalRecordCount, "000000001");
            header.SetData(eFileHeader.OriginatorsID, _OriginatorsID);
            header.SetData(eFileHeader.FileCreationNumber, _FileCreationNumber.ToString("000#"));
            header.SetData(eFileHeader.CreationDate, creationDate);
            header.SetData(eFileHeader.DestinationDataCentre, _DestinationDataCenter);
            header.SetData(eFileHeader.ReservedCustomer, new string(' ', 20));
            header.SetData(eFileHeader.CurrencyCodeIdentifier, "CAD");
            if (_SettlementAccountIndicator > 0)
            {
                var filler = new string(' ', 1190)
                                 + "0001"
                                 + "01"
                                 + "0" + _SettlementInstitutionID + _SettlementRoutingNumber
                                 + new string(' ', 201);
                header.SetData(eFileHeader.Filler, filler);
            }
            else { 
                header.SetData(eFileHeader.Filler, new string(' ', 1406));
            }
            return header;
	    }

        /// <summary>
        /// Adds one payment as a segment of the pending C record, creating that record when none is
        /// pending, and writes the record once it holds six segments. The totals are updated before
        /// the segment is built, so _totalNumberCreditTransactions already counts this payment when
        /// the trace number uses it.
        /// </summary>
        private bool CreateEFTEntryDetail()
        {
            decimal depositAmount = _depositAmount;
            string recipientID = _recipientID;
            string recipientName = _recipientName;
            string institutionID = _institutionID.ToString("00#");
            string branchRoutingNumber = _branchRoutingNumber.ToString("0000#");
            string accountNumber = _bankAccountNumber;

            if (branchRoutingNumber.Length > 0 && accountNumber.Length > 0)
            {
                _totalNumberCreditTransactions++;
                _totalValueofCreditTransactions += depositAmount;

                // A new record takes the current _logicalRecordCount as its nine-digit count, and
                // the counter goes up only when a record is written.
                if(_depositData == null || _depositData.DepositDataSegments.Count == 0)
                {
                    _depositData = new DepositData();
                    _depositData.LogicalRecordTypeID = "C";
                    _depositData.LogicalRecordCount = _logicalRecordCount.ToString("00000000#");
                    _depositData.OriginationControlData = _OriginatorsID + _FileCreationNumber.ToString("000#");
                }

                var dds = new DepositData.DepositDataSegment();
                // A zero type falls back to the settings default. The field is overwritten here,
                // but WriteDetailRecord sets it again for each payment.
                if (_transactionType == 0)
                {
                    _transactionType = _eftSettings.DefaultTransactionType;
                }
                dds.TransactionType = _transactionType.ToString("00#");
                // The amount is written as ten digits with an implied decimal point: 1234.5
                // formats as 00001234.50, and the first eight plus the last two characters give
                // 0000123450. Taking characters by position drops the decimal separator whatever
                // symbol the culture uses.
                string amount = depositAmount.ToString("00000000.00");
                amount = amount.Substring(0, Math.Min(amount.Length, 8)) + amount.Substring(amount.Length - Math.Min(amount.Length, 2));
                dds.Amount = amount;
                dds.DateFundsAvailable = _DateFundsAvailable;
                // Nine characters: '0', the three-digit institution and the five-digit routing
                // number.
                dds.InstitutionalID = "0" + institutionID + branchRoutingNumber;
                dds.PayeeAccountNumber = EFTString.Str_Pad_Wrd(accountNumber, 12, true);
                // The trace number is 22 characters: the first four characters of the data centre,
                // the full five-digit data centre, the four-digit creation number, four characters
                // of the originator ID starting at its sixth, and the five-digit count of payments
                // so far. Without a trace number, 22 zeros fill the same width.
                if (_RequireItemTraceNumber)
                {
                    dds.ItemTraceNumber = _DestinationDataCenter.Substring(0, 4) + //Destination Routing number or the first 4 digit of the DDC destination data centre
                            _DestinationDataCenter + //destination data centre for EFT credit received 5 digits
                            _FileCreationNumber.ToString("000#") + //File Creation Number 4 digits
                            _OriginatorsID.Substring(5, 4) +
                            _totalNumberCreditTransactions.ToString("00000");
                }
                else
                {
                    dds.ItemTraceNumber = new string('0', 22);
                }
                dds.StoredTransactionType = new string('0', 3);
                // Names and the reference are cut to their field width before padding, so they
                // cannot overrun the fixed layout.
                dds.OriginatorShortName = EFTString.Str_Pad_Wrd(_CompanyName.Substring(0, Math.Min(_CompanyName.Length, 15)), 15, true);
                dds.PayeeName = EFTString.Str_Pad_Wrd(recipientName.Substring(0, Math.Min(recipientName.Length, 30)), 30, true);
                dds.OriginatorLongName = EFTString.Str_Pad_Wrd(_CompanyName.Substring(0, Math.Min(_CompanyName.Length, 30)), 30, true);
                dds.OriginatorDirectClearerUserID = _OriginatorsID;
                dds.OriginatorCrossReferenceNumber = EFTString.Str_Pad_Wrd(recipientID.Substring(0, Math.Min(recipientID.Length, 19)), 19, true);
                // Missing returns values are replaced with zeros or spaces and stored back into
                // the fields, so later segments reuse them. LoadEFTSettings assigns the fields
                // again on the next settings check.
                if (_InstitutionalIDForReturns.Length == 0)
                {
                    _InstitutionalIDForReturns = "000";
                }
                if (_RoutingNumberForReturns.Length == 0)
                {
                    _RoutingNumberForReturns = "00000";
                }
                dds.InstitutionalIDForReturns = "0" + _InstitutionalIDForReturns + _RoutingNumberForReturns;
                if (_AccountNumberForReturns.Length == 0)
                {
                    _AccountNumberForReturns = new string(' ', 12);
                }
                dds.AccountNumberForReturns = _AccountNumberForReturns;
                dds.OriginatorSundryInformation = new string(' ', 15);
                dds.Filler = new string(' ', 22);
                // A settlement account of zero leaves two blanks. Any other value is written with
                // at least two digits, so 3 gives 03.
                if (_SettlementAccountIndicator == 0)
                {
                    dds.OriginatorDirectClearerSettlementCode = new string(' ', 2);
                }
                else
                {
                    dds.OriginatorDirectClearerSettlementCode = _SettlementAccountIndicator.ToString("0#");
                }
                dds.InvalidDataElementID = new string('0', 11);
                _depositData.DepositDataSegments.Add(dds);

                // If we reach six transactions, dump the depositData and clear the collection.
                if (_depositData.DepositDataSegments.Count == 6)
                {
                    _WriteDetailRecord(_depositData);
                    _logicalRecordCount++;
                    _depositSegments.Clear();
                    _depositData = null;
                }
            }
            return true;
        }

        /// <summary>
        /// Joins the record prefix and each segment's fields in this order with no separators. The
        /// layout therefore depends entirely on every field already having its exact width and on
        /// this order of appends.
        /// </summary>
        private void _WriteDetailRecord(DepositData depositData)
        {
            var  sb = new StringBuilder();
            sb.Append(depositData.LogicalRecordTypeID);
            sb.Append(depositData.LogicalRecordCount);
            sb.Append(depositData.OriginationControlData);
            foreach (DepositData.DepositDataSegment dds in depositData.DepositDataSegments)
            {
                sb.Append(dds.TransactionType);
                sb.Append(dds.Amount);
                sb.Append(dds.DateFundsAvailable);
                sb.Append(dds.InstitutionalID);
                sb.Append(dds.PayeeAccountNumber);
                sb.Append(dds.ItemTraceNumber);
                sb.Append(dds.StoredTransactionType);
                sb.Append(dds.OriginatorShortName);
                sb.Append(dds.PayeeName);
                sb.Append(dds.OriginatorLongName);
                sb.Append(dds.OriginatorDirectClearerUserID);
                sb.Append(dds.OriginatorCrossReferenceNumber);
                sb.Append(dds.InstitutionalIDForReturns);
                sb.Append(dds.AccountNumberForReturns);
                sb.Append(dds.OriginatorSundryInformation);
                sb.Append(dds.Filler);
                sb.Append(dds.OriginatorDirectClearerSettlementCode);
                sb.Append(dds.InvalidDataElementID);
            }
            _eftFile.WriteEFTRecord(sb.ToString(), _HardReturn);
        }

        /// <summary>
        /// Fills every field with spaces at the width a real segment uses. The widths sum to 240,
        /// so six segments plus the 24-character prefix (with a 10-character originator ID) make a
        /// 1464-character record.
        /// </summary>
        private void AddBlankSegment(ref DepositData depositData)
        {
            DepositData.DepositDataSegment dds = new DepositData.DepositDataSegment();
            dds.TransactionType = new string(' ', 3);
            dds.Amount = new string(' ', 10);
            dds.DateFundsAvailable = new string(' ', 6);
            dds.InstitutionalID = new string(' ', 9);
            dds.PayeeAccountNumber = new string(' ', 12);
            dds.ItemTraceNumber = new string(' ', 22);
            dds.StoredTransactionType = new string(' ', 3);
            dds.OriginatorShortName = new string(' ', 15);
            dds.PayeeName = new string(' ', 30);
            dds.OriginatorLongName = new string(' ', 30);
            dds.OriginatorDirectClearerUserID = new string(' ', 10);
            dds.OriginatorCrossReferenceNumber = new string(' ', 19);
            dds.InstitutionalIDForReturns = new string(' ', 9);
            dds.AccountNumberForReturns = new string(' ', 12);
            dds.OriginatorSundryInformation = new string(' ', 15);
            dds.Filler = new string(' ', 22);
            dds.OriginatorDirectClearerSettlementCode = new string(' ', 2);
            dds.InvalidDataElementID = new string(' ', 11);
            depositData.DepositDataSegments.Add(dds);
        }

        /// <summary>
        /// Builds the Z record, with the debit and error-correction fields always zero. The credit
        /// total is formatted to fifteen characters and cut to fourteen without the separator, so
        /// 1234.50 gives 00000000123450. The credit count is padded to eight digits.
        /// </summary>
        private FileFooterMap CreateFileFooter()
        {
            var footer = new FileFooterMap();
            footer.SetData(eFileFooter.LogicalRecordTypeID, "Z");
            footer.SetData(eFileFooter.LogicalRecordCount, _logicalRecordCount.ToString("000000000"));
            footer.SetData(eFileFooter.OriginatorsControlData, _OriginatorsID + _FileCreationNumber.ToString("000#"));
            footer.SetData(eFileFooter.TotalValueOfDebitTransactions, new string('0', 14));
            footer.SetData(eFileFooter.TotalNumberOfDebitTransactions, new string('0', 8));
            string totalValueCredit = _totalValueofCreditTransactions.ToString("000000000000.00");
            totalValueCredit = totalValueCredit.Substring(0, Math.Min(totalValueCredit.Length, 12)) + totalValueCredit.Substring(totalValueCredit.Length - Math.Min(totalValueCredit.Length, 2));
            footer.SetData(eFileFooter.TotalValueOfCreditTransactions, totalValueCredit);
            footer.SetData(eFileFooter.TotalNumberOfCreditTransactions, _totalNumberCreditTransactions.ToString("0000000#"));
            footer.SetData(eFileFooter.TotalValueOfErrorCorrectionsTypeE, new string('0', 14));
            footer.SetData(eFileFooter.TotalNumberOfErrorCorrectionsTypeE, new string('0', 8));
            footer.SetData(eFileFooter.TotalValueOfErrorCorrectionsTypeF, new string('0', 14));
            footer.SetData(eFileFooter.TotalNumberOfErrorCorrectionsTypeF, new string('0', 8));
            footer.SetData(eFileFooter.Filler, new string(' ', 1352));
            return footer;
        }

        /// <summary>
        /// Disposing releases only the file creation number manager. An open EFT file is closed
        /// only through CloseEFTFile or DeleteEFTFile.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _fcnm.Dispose();
            }
        }

        #region Private Data

        /// <summary>
        /// Set by SetEFTSettings, and every settings load reads through it, so it must be set
        /// before any validation or file creation.
        /// </summary>
        private ICanadianEFTSettings _eftSettings;

        /// <summary>
        /// Six-character funds date set by InitForWritingFile and copied into every segment.
        /// </summary>
        private string _DateFundsAvailable = string.Empty;
        private string _CompanyName = string.Empty;
        private string _OriginatorsID = string.Empty;
        private string _DestinationDataCenter = string.Empty;
        private string _InstitutionalIDForReturns = string.Empty;
        private string _RoutingNumberForReturns = string.Empty;
        private string _AccountNumberForReturns = string.Empty;
        private string _SettlementInstitutionID = string.Empty;
        private string _SettlementRoutingNumber = string.Empty;
        private DateTime _FileCreationDate;
        private string _strFileCreationDate = string.Empty;
        private int _FileCreationNumber;
        /// <summary>
        /// Taken from the settlement account number setting. Zero means no settlement account; any
        /// other value turns on the settlement filler in the header and the settlement code in each
        /// segment.
        /// </summary>
        private int _SettlementAccountIndicator;
        private bool _RequireItemTraceNumber;
        /// <summary>
        /// Taken from the optional hard return setting and passed to every WriteEFTRecord call.
        /// </summary>
        private bool _HardReturn;
        private EFTFile _eftFile;
        private EFTFileState _eftFileState;
        private Assembler _assembler;
        /// <summary>
        /// The deposit record still collecting segments, or null when none is pending. WriteFooter
        /// flushes it.
        /// </summary>
        private DepositData _depositData;
        private List<DepositData.DepositDataSegment> _depositSegments = new List<DepositData.DepositDataSegment>();
        /// <summary>
        /// The number the next written record will carry. WriteHeader resets it to 1, and it ends
        /// as the footer's own number.
        /// </summary>
        private int _logicalRecordCount = 1;
        /// <summary>
        /// Running sum of the payments in dollars as a decimal; WriteHeader resets it.
        /// </summary>
        private decimal _totalValueofCreditTransactions;
        private int _totalNumberCreditTransactions;
        private decimal _depositAmount = 0.0m;
        private string _recipientID = string.Empty;
        private string _recipientName = string.Empty;
        private string _longErrorMessage = string.Empty;
        private string _shortErrorMessage = string.Empty;
        private uint _institutionID;
        private uint _branchRoutingNumber;
        private string _bankAccountNumber = string.Empty;
        private ushort _transactionType;
        private FileCreationNumberManager _fcnm = new FileCreationNumberManager();
        #endregion


        /// <summary>
        /// Line break placed between the paragraphs of user messages.
        /// </summary>
        private static string CrtLnf = "\r\n";

        /// <summary>
        /// NoFile moves to CreatedAndOpen on OpenEFTFile with closeFile false, then to
        /// CreatedAndClosed on CloseEFTFile, and back to NoFile after a successful delete or on
        /// InitForWritingFile.
        /// </summary>
        private enum EFTFileState {NoFile, CreatedAndOpen, CreatedAndClosed };
    }
}
