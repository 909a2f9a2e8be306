namespace WindowsUI
{
    /// <summary>
    /// Numbered result codes. Each member's number is its identity, not its position: declarations
    /// are grouped by topic and not sorted, so a new member needs an unused number checked against
    /// the whole list. Several members share a value, which makes them interchangeable once cast
    /// from an int.
    /// </summary>
    public enum DBError
    {
        /// <summary>
        /// This is default(DBError), so a field or array slot that was never assigned reads as
        /// success.
        /// </summary>
        kNone = 0,                      //The command was completed successfully.
        /// <summary>
        /// This is the only negative member. Enum.GetValues sorts by unsigned magnitude, so this
        /// value comes after every positive code when members are listed.
        /// </summary>
        kInternalError = -1,            //An error occurred that should never occur. Please report this error — quoting the exact error message — to MiraLor technical support.
        kUserAbort = 1,                 //The user canceled the action.
        kOutOfMemory = 2,               //Command is too large (memory/RAM error).
        kUnavailableCommand = 3,        //Command is unavailable (for example, wrong operating system, mode, or user privilege level).
        kUnknownCommand = 4,            // unknown command
        kInvalidCommand = 5,            //Command is invalid (for example, a Set Field script step does not have a calculation specified).
        kReadOnlyFile = 6,              //File is read-only; data or schema cannot be modified.
        kOutOfStack = 7,                //Not enough remaining memory to complete command (stack error).
        kEmpty = 8,                     //Command cannot be used with an empty database file.
        kAccessDenied = 9,              //Incorrect password. Or the password does not include the necessary privilege to access the action. Or the account is disabled.
        kDataMissing = 10,              //An insufficient number of parameters were supplied to the command. For example, a script step may be missing a parameter required for the selected Perform Script option.
        kInvalidName = 11,              //A function in a calculation references something, such as a Field name, Layout name, and so on, that is not present in the file. Check the spelling of the names used in calculations.
        kNotUniqueName = 12,            //File contains a name that is already used by something else. For example, a Value List name may already be defined in this file, or a Privilege Set name may already be defined in this file.
        kHasReferences = 13,            // cannot delete as it's being used by something else in the file 
        kOutOfRange = 14,               // value not within specified range

        kDivideByZero = 15,             //trying to divide by zero when evaluating an expression
        kRetryError = 16,               //Retry SQL statement from Open SQL command or Push SQL script step
        kInvalidCharacterSet = 17,      //Invalid text encoding 
        kLoginRequired = 18,            //Client not logged in, user credentials required. 
        kNotASCIIAlphaNumeric = 19,     //File name contains non-AlphaNumeric characters.
        kCanceledByScript = 20,         //A script was cancelled when running another script.
        kNotSupported = 21,             //Writing properties to read-only object
        kNoReturnOrInvalidReturnType = 22,  //Error: MiraLor plug-in does not return a return type or invalid type returned.
        /// <summary>
        /// 212 and 213 sit inside the 200 block, next to the privilege codes, and not beside the
        /// codes below 100.
        /// </summary>
        kInvalidCredentials = 212,      //Invalid user account and/or password. Please try again.
        kInvalidPassword = 213,         //You do not have the privilege set required to complete this action. Or Contact the owner of the privileges.
        /// <summary>
        /// The 800 block is split. 805, 806, 807, 809, 816 and 824 are declared here, and the rest
        /// of the block is declared further down. Check both places for a free number.
        /// </summary>
        kCannotOpenDamagedFile = 805,   //File(s) cannot be opened because some or all of the file header information is missing or damaged. You may want to recover the file.
        kCannotOpenWithThisVersion = 806, //File(s) cannot be opened because of incompatibility between the MiraLor Pro / MiraLor Server software version of the file and the opening host software version. A file originating from a later software version cannot be opened by an earlier version. Note that this error message is not currently functional since MiraLor Pro / MiraLor Server can open files from the current version and the two previous versions.
        kCannotOpenUnrecognizableFile = 807,    //File(s) cannot be opened because the file does not appear to be a MiraLor file or the file may be encoded with a character encoding unsupported by this version of MiraLor Pro / MiraLor Server.
        kDiskFull = 809,                //A MiraLor file cannot be extended because there is insufficient space available on the disk (Mac OS) or in the working set (Windows).
        kCannotConvertFile = 816,		// The file "<Filename>" cannot be converted because a temporary file cannot be created. (817 -- possibly File does not have enough privileges for the operation)
        kFileIsDamaged = 824,           //The file may be damaged.
        kSMTPAuthenticationFailed = 1501,       //Please check your email settings.
        kSMTPConnectionRefused = 1502,          //Communication link failure (email cannot be sent).
        kSMTPSSLError = 1503,                   //SMTP TLS Error.
        kSMTPEncryptionRequried = 1504,         //Encryption is required by Email Server. Please check your email settings.
        kSMTPAuthenticationNotSupported = 1505, //SMTP authentication not supported by email server.
        kSMTPEmailSendFailed = 1506,            //Email send failed.
        kSMTPLoginError = 1507,                 //SMTP login error or the MiraLor user account did not provide an email address. Please check your email settings.
        kOAuthGenerateJWTFailed = 1541,         //OAuth failed to generate JWT assertion.
        kOAuthRequestAccessTokenFailed = 1542,  //OAuth failed to request access token.
        kOAuthSendMailFailed = 1543,            //OAuth: Send email failed.
        kURLConnectionUnsupportedProtocol = 1626,   //Unsupported protocol for the given URL.
        kURLConnectionAuthenticationFailed = 1627,  //Authentication failed. Wrong username or password used.
        kURLConnectionSSLError = 1628,              //SSL initialization failed.
        kURLConnectionTimeout = 1629,               //Timeout.
        kURLConnectionMalformat = 1630,             //URL using bad/illegal format.
        kURLConnectionGeneralFail = 1631,           //Something went wrong.
        kWarnURLConnectionSSLCertificateExpired = 1632, //Expired SSL certificate.
        kWarnURLConnectionSSLCertificateSelfSigned = 1633,  //SSL certificate is self signed.
        kWarnURLConnectionSSLCertificateVerificationError = 1634,   //SSL certificate verification failed.
        kWarnConnectionSSLNotPresent = 1635,        //SSL certificate not present.
        kCertificateNotMatchHostName = 1636,        //SSL certificate hostname does not match.
        kRemoteFmpProtocolRequest = 1637,           //Remote fmp protocol request.
        kHostBlockNewUsersEnabled = 1638,           //Cannot connect. MiraLor Cloud service is temporarily unavailable. Try again later.
        kHostIsStandby = 1639,                      //The server is running but temporarily prohibits account maintenance and sharing.
        kBelradorStudioURLError = 1650,               //Unable to get API URL stored on the AI account.
        kBelradorConnectFlowErrorInPayload = 1655,    //Flow finished with errors.
        kProcessTerminated = 10016,     //The MiraLor Server process that was processing your client connection has terminated prior to completing your operation. MiraLor Pro terminates the session; other clients are not affected. <br> This may occur when MiraLor Server detects that a process is hung and preemptively terminates that process. The timeout duration is set using the Process Watchdog Timeout preference in the MiraLor Server Admin Console. <br> If you believe that your operation was not hung, you can try the operation again or increase the Process Watchdog Timeout value to wait longer before MiraLor Server preemptively terminates the process.
        kServerTooManyInvalidAttempts = 10025,  //You have exceeded the maximum number of consecutive attempts to connect to this file. An hour must pass before you can attempt to connect again. You may notice a delay while MiraLor Server disconnects and logs all appropriate information.
        kServerTooManySessions = 10026,     //The maximum number of concurrent client connections has been reached. Retry the operation later.
        kFailedToLaunchProcess = 10027, //MiraLor Server was unable to launch a process to handle your client connection.

        kCannotReadStream = 20000,  //Could not read text stream
        kNoStyleRuns = 20010,   //A known instance where this error message results is that styling specified in MiraLor 8 cannot be applied to a field of type TEXT(255). <br> <br> This error message may also result if there is no error state in the client container and there is a problem rendering the data. You should check for an error value in $error and base64 decode a container from the client to ensure that it is valid, before passing it to a C API or managed API method that will manipulate it.
        kStyleNotFound = 20011, //The style name specified is not defined in the default style table. You can use geteffectivestylelist to examine the whole table and fmphowmany to find out how many styles the table has.
        kCannotReadStyles = 20012,  //Character styles with font size less than 1 were detected in the MiraLor 8 text data. If present, this sets the global error state. When MiraLor Server receives this error code in a query response and caches the response for WPE, it converts these invalid text styles to the wildcard style.
        kCannotWriteStyles = 20013, //No error message in API docs.
        kBufferIsFull = 20100,  //Character text is too large for the buffer.
        kNoStream = 20101,  //Container contains an empty stream or the C API (fmpbinaryload() or fmpbinarysave()) attempted to access a container stream that does not exist.
        kUnicodeInternal = 20200,   //Unable to convert because of an unknown reason
        kUnicodeBufferTooSmall = 20201, //Unable to convert because the output buffer is too small.
        kUnicodeIllegalSequence = 20202,    //Unable to convert because illegal sequence was found.
        kUnicodeInputBufferNull = 20203,    //Unable to convert because the input buffer is zero.
        kUnicodeOutputSizeNull = 20204, //Unable to convert because the input buffer size is zero.
        kUnicodeInvalid = 20205,    //Unable to convert because the source unicode is not valid
        kCannotSet = 20300, //Unable to set value for current locale because the setting is not supported.
        kUnicodeConversionError = 20301,    //Unicode conversion error
        kUnknownUniversalPathType = 20302, //Unknown universal path type
        // FileSupport
        kCancelled = 20400, //User cancelled
        kEndOfFile = 20401, //Attempted to read beyond the end of the file
        kPermission = 20402,        //No permission for file or directory
        kSpecification = 20403, //File specification error
        /// <summary>
        /// No message comment. The name alone describes the outcome.
        /// </summary>
        kFileNotOpen = 20404,
        kFileNotFound = 20405,
        kFileExists = 20406,    //File already exists
        kAlreadyOpen = 20407,   //File already open
        kRead = 20408,          //File read error
        kWrite = 20409,         //File write error (possibly disk is full)
        kIO = 20410,            //File I/O error (general)
        kOperationNotAllowed = 20411,   //Operation not allowed
        kForkNotFound = 20412,  //a file's data or resource fork not found
        kTooManyFiles = 20413,  //too many files being opened simultaneously (Mac OS X)
        kFileIsEncrypted = 20414,
        /// <summary>
        /// 20415 is skipped in this block and has no member.
        /// </summary>
        kFileHardlinkNotSupported = 20416, //An unsupported operation for hard linked files that are in the current process
        kFileNotOnTheSameDevice = 20417, //File(s) cannot be renamed because they are not on the same volume
        kNotEnoughSpace = 20418,
        kDBsNotClosed = 20419,  //Database files not closed during transaction
        kMaxFilesReached = 20420,   //Maximum number of open files already reached (Mac OS X)
        kDelete = 20421,        //File delete error
        // FileSupport Dir
        kDirectoryNotFound = 20500, //Attempted to refer to a directory that does not exist
        kDirectoryNotEmpty = 20501, //Attempted to delete a non-empty directory
        kDirectoryRenameError = 20502,  //Attempted to rename a directory to an invalid name
        // Socket
        kNetInitializationErr = 20600, //Network initialization error
        kNetCannotHostErr = 20601, //Cannot host MiraLor (perhaps not a sharing build?)
        kNetConnectionErr = 20602, //Network connection attempt failed
        kNetCommunicationsErr = 20603, //Error while communicating with a remote host (maybe remote host is an older version?)
        kInstallCodeConflict = 20604, //client and server have conflicting license install codes (not installed with compatible encoding key)
        kNetworkUnavailable = 20605, // Network unavailable (Win only - ip resolving failed  gethostname(... ) != 0 or  == 0 but host is NULL 

        kNetAddressNotResolved = 20606, //Network address not resolved
        kPostNetCommunicationsErr = 20610, //Network communications error subsequent to successful connection setup
        kCannotReconnectFileErr = 20611, //Cannot re-connect to last file because it was opened successfully when application was launched. (for auto login feature)
        // Certificates
        kInvalidCertificateFile = 20620, //Invalid certificate file.
        kCertificateNotMatchPrivateKey = 20621, //Certificate doesn't match the private key.
        kInvalidSignature = 20622, //Invalid signature for the signed object.
        kSSLVerifyError = 20623, //SSL verify error.
        kSignUpdatError = 20624, //Signature update error.
        kSignFinalError = 20625, //Signature finalize error.
        kInvalidPemFile = 20626, //Invalid PEM file.
        kPrivatePublicTypeMismatch = 20627, //Private key type does not match public key type
        kPKIKeyTypeUnknown = 20628, //Unrecognized PKI type
        kPKIKeyNotAbleToGetKey = 20629, //Unable to retrieve key from certificate
        kSSLCertHasExpired = 20630, // SSL certificate has expired
        kSSLSelfSignedCertError = 20631, // SSL certificate verification error (usually this means the cert is self signed)
        kSSLCertVerificationError = 20632, //SSL certificate verification error (usually this means the cert is self-signed)
        kSSLNotPresent = 20633, // SSL certificate is not present (unsecured connection) 
        kSSLCertificateChainError = 20634,  //Some certificate in the chain is not valid or verification error (usually this means the cert is self-signed)
        kSSLCertTrustNotTimeValid = 20635,
        kSSLCertTrustIsRevoked = 20636,
        kSSLCertTrustNotValidForUsage = 20637,
        kSSLCertTrustIsUntrustedRoot = 20638,
        kSSLCertTrustRevocationUnknown = 20639,
        kSSLCertTrustIsCyclic = 20640,
        kSSLCertTrustIsPartialChain = 20641,
        kSSLCertCTLIsNotTimeValid = 20642,
        kSSLCertCTLIsNotSignatureValid = 20643,
        kSSLCertCTLIsNotValidForUsage = 20644,
        kSSLCertChainContextNone = 20645,
        kSSLCertChainPolicyError1 = 20646,  //Usually this means the cert is self-signed
        kSSLCertChainPolicyError2 = 20647,
        kFMPProtocolAllowed = 20648,  //Fmp protocol is allowed only when access through the internet
        kNotEnoughFooterSize = 20650, //Size of encrypted file is too small to read encryption info
        kEncryptionError = 20651, //General encryption error
        kEncryptionRequiredError = 20652, //Client requires encrypted connections
        kOAuthClientRequestQuerryErr = 20680,
        kFileBoxInternal = 20689,
        kFileBoxOutOfSync = 20690,
        kFileBoxBindingError = 20691,
        kFileBoxRedoLogQNotEmpty = 20692,
        kFileBoxNetworkConnectionError = 20693,
        kFileBoxBindingInProgressError = 20694,
        kFileBoxCannotCleanupRedologs = 20695,
        kFileBoxListFilesError = 20696,
        kFileBoxDownloadRCError = 20697,
        kFileBoxInvalidStreamingURL = 20698,
        kFileBoxInvalidRCDataConversion = 20699,
        kFileBoxInvalidObjectKey = 20700,
        kFileBoxCopyRCError = 20701,
        kFileBoxStreamNotFromLocal = 20702,
        kFileBoxStreamRetryError = 20703,
        kFileBoxTagNotFoundError = 20704,
        kFileBoxEARKeyNotFound = 20705,
        kFileBoxFMIDNotFound = 20706,
        kFileBoxOpenContainerFound = 20707,
        kMigrationFailed = 20708,
        kFileBoxInvalidTagFormat = 20709,
        kFileBoxInputSizeError = 20710,
        kFileBoxDownloadSizeError = 20711,
        kFileBoxBucketKeyNotFound = 20712,
        kFileBoxRegistrationOverLimit = 20713,
        kFileBoxRegistrationWrongInfo = 20714,
        kFileBoxStorageInUse = 20715,
        kFileBoxStorageNotFound = 20716,
        kFileBoxAlreadyConnected = 20717,
        kFileBoxAlreadyDisconnected = 20718,
        kFileBoxMissingParameter = 20719,
        kFileBoxNotEmpty = 20720,
        kFileBoxOccupied = 20721,
        kFileBoxBindTooFrequently = 20722,
        kFileBoxRegistrationDuplicate = 20723,
        kFileBoxIsBusy = 20724,
        kFileBoxInvalidMSN = 20725,
        kFileBoxInvalidTarKey = 20726,
        kFileBoxRemoteStorageFull = 20727,
        kFileBoxLocalDiskFull = 20728,
        kFileBoxMissingIntervalFile = 20729,
        kFileBoxNotPrimaryError = 20730,
        kFileBoxIsOwnerError = 20731,
        kAppleIdNotFoundError = 20801,
        kAppleIdPasscodeNotFoundError = 20802,
        kAppleIdPasscodeExpireError = 20803,
        kInvalidAppleIdTypeAccountError = 20804,
        kInvalidEmailFormatError = 20805,
        kSendPasscodeEmailFailedError = 20806,
        kAppleTokenVerifyFailedError = 20807,
        kEmailJsonFileParseError = 20808,
        kAppleSignInConfigFileParseError = 20809,
        kAppleIdAccountDisabledError = 20810,
        kParallelMultiTaskHandlerStarted = 20901,
        kAPIGatewayInternalError = 21001,
        kAPIGatewayTaskTimeout = 21002,
        kJSONResponseParseError = 21003,
        KInvalidGPTEncodingNameError = 21011,
        kBytePairEncodingRankFileNotFound = 21012,
        kAIModelServerInstallError = 21013,
        /// <summary>
        /// Codes in the 100 to 700 blocks start here, after the 20000 codes. Declaration order has
        /// no effect on their values.
        /// </summary>
        kFileMissing = 100,
        kRecordMissing = 101,
        kFieldMissing = 102,
        kRelationMissing = 103,
        kScriptMissing = 104,
        kLayoutMissing = 105,
        kTableMissing = 106,
        kIndexMissing = 107,
        kValueListMissing = 108,
        kPrivilegesMissing = 109,
        kRelatedTablesMissing = 110,
        kInvalidRepetition = 111,
        kWindowMissing = 112,
        kFunctionMissing = 113,
        kFileReferenceMissing = 114,
        kMenuSetMissing = 115,
        kLayoutObjectMissing = 116,
        kDataSourceMissing = 117,
        kThemeMissing = 118,
        kIncompatibleEmailClient = 119,
        kCoreComponentMissing = 130,
        kLanguageComponentMissing = 131,
        kNoRecordAccess = 200,
        kNoFieldWriteAccess = 201,
        kNoFieldReadAccess = 202,
        kNoPrintAccess = 203,
        kNoSortAccess = 204,
        kNoImportAccess = 205,
        kNoPasswordChangeAccess = 206,
        kNoSchemaChangeAccess = 207,
        kMinPasswordLength = 208,
        kDuplicatePassword = 209,
        kUserAccountDisabled = 210,
        kPasswordExpired = 211,
        kTooManyInvalidAttempts = 214,
        kCannotDuplicateGuest = 216,
        kNotAllowedOnAdministrator = 217,
        kPasswordsNotSame = 218,
        kUserIsUnlicensed = 219,
        kFileLocked = 300,
        kRecordLocked = 301,
        kTableLocked = 302,
        kSchemaLocked = 303,
        kLayoutLocked = 304,
        kLayoutLockConflict = 305,
        kModIdDoesNotMatch = 306,
        kTransactionLostLocks = 307,
        kThemeLocked = 308,
        kCheckedOut = 309,
        kAccountBeingLocked = 310,
        kPlugInExists = 311,
        kEmptyQuery = 400,
        kNoRecordsFound = 401,
        kNoDependentLookup = 402,
        kInvalidSort = 404,
        kInvalidReplace = 406,
        kInvalidRelation = 407,
        kInvalidDataType = 408,
        kInvalidImport = 409,
        kInvalidExport = 410,
        kInvalidRecover = 412,
        kInvalidFieldType = 413,
        kInvalidLayout = 414,
        kRelatedRecordRequired = 415,
        kPrimaryKeyRequired = 416,
        kUnsupportedESSDataSource = 417,
        kInsertFailed = 418,
        kInvalidDate = 500,
        kInvalidTime = 501,
        kInvalidNumber = 502,
        kValueOutOfRange = 503,
        kNotUniqueValue = 504,
        kNotExistingValue = 505,
        kNotMemberValue = 506,
        kNotValidValue = 507,
        kInvalidQueryValue = 508,
        kMissingRequiredValue = 509,
        kMissingJoinValue = 510,
        kExceedsMaximumLength = 511,
        kRecordAlreadyModified = 512,
        kExceedsTheoreticalMaxLength = 513,
        kPrintError = 600,
        kPrintHeaderFooterTooLarge = 601,
        kPrintBodyTooLarge = 602,
        kPrintPDFFieldNotContainer = 604,
        kPrintPDFieldEmpty = 605,
        kPrintPDFUnsupportedType = 606,
        kPrintPDFPasswordRequired = 607,
        kPrintPDFPrintingNotAllowed = 608,
        kWrongImportFileType = 700,
        kTranslatorMissing = 711,
        kInsufficientPrivileges = 714,
        kExcelMissingElement = 715,
        kProhibitedSQLCommand = 716,
        kIncompleteProfile = 717,
        kXMLParserError = 718,
        kXSLTransformError = 719,
        kRepeatingFieldsNotSupported = 720,
        kXMLXSLExceptionError = 721,
        kImportTargetHasNoFields = 722,
        kImportNoTablePermissions = 723,
        kImportNoCreatePermission = 724,
        kImportNoEditPermission = 725,
        kImportMoreSourceThanTarget = 726,
        kImportMoreTargetThanSource = 727,
        kImportRecordsFailed = 729,
        kUnsupportedExcelFileType = 730,
        kCannotInsertPackage = 732,
        kImportSameTableError = 733,
        kNotAPicture = 734,
        kErr_DataTruncated = 736,
        kWarnThemeAlreadyExists = 738,
        kCannotCreateFile = 800,
        kCannotCreateTempFile = 801,
        kCannotOpenFile = 802,
        kCannotOpenFileInUse = 803,
        kCannotOpenAsReadOnly = 804,
        kDamagedAccessPrivileges = 808,
        kDiskLocked = 810,
        kOpenTemporaryFile = 811,
        kExceedsHostCapacity = 812,
        kLockSynchronization = 813,
        kTooManyFilesOpen = 814,
        kNestedOpenFailed = 815,
        kCannotOpenWrongBindingKey = 817,
        kCannotCopyRemote = 819,
        kFileIsClosing = 820,
        kDisconnectedFromHost = 821,
        kFMIFileNotFound = 822,
        kNetworkGuestsConnected = 823,
        kFileNotAuthorized = 825,
        kInvalidFilePath = 826,
        kFileNotCreatedDataMissing = 827,
        kInvalidFilePathChr = 828,
        kInvalidPDFFileID = 829,
        kInvalidPDFFile = 830,
        kInvalidPDFPassword = 831,
        kPDFPagesModifyNotAllowed = 832,
        kPDFFileAlreadyOpen = 833,
        kNotValidBaseDirectoryPath = 850,
        kDeleteOrphanRemoteContainer = 851,
        kCannotWriteToExternalStorage = 852,
        kContainerTransferError = 853,
        kCannotAddRCRedoLog = 861,
        kAddonFailureDueToSchemaLock = 870,
        kCoreMLModelNotLoaded = 871,
        kCoreMLModelNotSupported = 872,
        kPSOSWithCallbackNotSupported = 873,
        kPSOSWithCallbackParameterError = 874,
        kSetLLMAccountEndpointMissingError = 875,
        kCannotFindTblInLayoutError = 876,
        kCannotFindLLMAccountError = 877,
        kLLMRequestOptionsJSONFormatParseError = 878,
        kLLMRequestParametersJSONFormatParseError = 879,
        kLLMEmbeddingInvalidRequestError = 880,
        kLLMEmbeddingError = 881,
        kLLMExtendedError = 882,
        kLLMRepetitionFieldsNotSupported = 883,
        kLLMOtherLLMExtendError = 884,
        kLLMOtherLLMEndpointError = 885,
        kRAGSpaceError = 887,
        kLLMTrainInvalidAlgorithmError = 888,
        kLLMTrainInvalidParameterError = 889,
        kLLMTemplateNotFoundError = 890,
        kLLMTemplateModelMismatchError = 891,
        kCannotFindRAGAccountError = 892,
        kLLMFineTuneFailedJSONLFileError = 893,
        kLLMTrainModelNotFoundError = 894,
        kWPE_NoFMHostAvailable = 1100,
        kWPE_IPAccessRestricted = 1101,
        kWPE_BadPasscode = 1102,
        kWPE_MaxNumberOfWebEngines = 1103,
        kParseError = 1200,
        kCalcTooFewParams = 1201,
        kCalcTooManyParams = 1202,
        kCalcUnexpectedEnd = 1203,
        kCalcUnexpectedToken = 1204,
        kCalcUnterminatedCmmt = 1205,
        kCalcUnterminatedString = 1206,
        kCalcUnbalancedParen = 1207,
        kCalcUnknownFunction = 1208,
        kCalcUnknownName = 1209,
        kCalcAlreadyRegistered = 1210,
        kCalcListUsage = 1211,
        kCalcOperatorMissing = 1212,
        kCalcVariableNotUnique = 1213,
        kCalcExpectedFieldOnly = 1214,
        kCalcInvalidGetFlag = 1215,
        kCalcSummaryFieldOnly = 1216,
        kCalcInvalidBreakField = 1217,
        kCalcBadFmt = 1218,
        kCalcCircularFormula = 1219,
        kCalcInvalidSummarizedFieldType = 1220,
        kCalcInvalidSummarizedDataType = 1221,
        kCalcCannotBeStored = 1222,
        kCalcUnimplemented = 1223,
        kCalcUndefined = 1224,
        kCalcFunctionNotSupported = 1225,
        kPoorName = 1300,
        kParamNameAlreadyInUse = 1301,
        kODBCComponentsNotInstalled = 1400,
        kODBCFailedToAllocateEnvironment = 1401,
        kODBCFailedToFreeEnvironment = 1402,
        kODBCFailedToDisconnect = 1403,
        kODBCFailedToAllocateConnection = 1404,
        kODBCFailedToFreeConnection = 1405,
        kODBCFailedCheckForSQLAPI = 1406,
        kODBCFailedToAllocateStatement = 1407,
        kODBCExtendedError = 1408,
        kODBCErrorNoInfo = 1409,
        kODBCCommLinkError = 1413,
        kODBCSQLStatementTooLong = 1414,
        kODBCBusyDisconnecting = 1415,
        kStudioRowTooLarge = 1416,
        kNoPHPPrivileges = 1450,
        kMustBeRemoteFile = 1451,
        kErrFailedToInit = 1550,
        kErrCantInstallPlugin = 1551,
        kPluginErrResult1 = 1552,
        kPluginErrResult2 = 1553,
        kPluginErrResult3 = 1554,
        kPluginErrResult4 = 1555,
        kPluginErrResult5 = 1556,
        kPluginErrResult6 = 1557,
        kPluginErrResult7 = 1558,
        kPluginErrResult8 = 1559,
        kResourceNotFound = 1700,
        kServerBusy = 1701,
        kInvalidAuthenticationInfo = 1702,
        kAuthenticationFailed = 1703,
        kUnsupportedHttpVerb = 1704,
        kMissingRequiredHeader = 1705,
        kUnsupportedParameter = 1706,
        kMissingRequiredParameter = 1707,
        kInvalidParameter = 1708,
        kInvalidOperation = 1709,
        kInvalidJSONInput = 1710,
        kServerLicenseExpired = 1711,
        kPrivateKeyFileExists = 1712,
        kAPINotAvailableOnCloud = 1713,
        /// <summary>
        /// Upper bound of the block starting at 1700. Codes in the block run from kResourceNotFound
        /// to kAPINotAvailableOnCloud, well below this end value.
        /// </summary>
        kFMDapiErrorRangeEnd = 1799,
        /// <summary>
        /// Same value as kErr_DamagedFile. A value of 2000 compares equal to both names, and
        /// ToString may return either one.
        /// </summary>
        kMappedErrorStart = 2000,
        kErr_NoRecordsPresent = 2007,
        kImportExceededMaxLoginAttempts = 2008,
        kErr_NoFieldsDefined = 2009,
        kErr_UnsupportedLanguages = 2016,
        kErr_IncompatibleFile = 2017,
        kErr_InvalidImportUpdate = 2020,
        kErr_ImportFilePassword = 2023,
        kErr_MemoFileMissing = 2024,
        kErr_RelatedRepeatingFieldsNotSupported = 2034,
        kErr_XMLParserErrorWithXSL = 2035,
        kFindReplaceRecordsFieldsSkipped = 2036,
        kMultipleErrorsDuringOperation = 2040,
        kODBCDataSourceUsageError = 2045,
        kDeprecatedFunctionality = 2046,
        kBentoSourceNotSupported = 2047,
        kUnsupportedExcel2007FileType = 2048,
        kRosettaSystemMissing = 2050,
        kCannotEmbedFont = 2051,
        kQuickFindNoRecordsFound = 2052,
        kQuickFindEmptyQuery = 2053,
        kQuickFindNoFieldsEnabled = 2054,
        kNonIndexableField = 2055,
        kErr_ScriptCannotRun = 2056,
        kDisconnectedFromHostConcurrency = 2058,
        kFMIDUnavailable = 2059,
        kInsufficientFmidDebugPrivileges = 2060,
        kInsufficientFmidAccessPrivileges = 2061,
        /// <summary>
        /// Shares 2062 with kUploadFileAlreadyHosted. The two cannot be told apart by value, and a
        /// switch cannot use both as case labels.
        /// </summary>
        kSemanticFindNoRecordsFound = 2062,
        kMagnolia_General = 2065,
        kMagnolia_MigrateSchemaFail = 2066,
        kMagnolia_MigrateRecordsFail = 2067,
        kFindNoFieldsEnabled = 2068,
        /// <summary>
        /// kUnsuppressedStart, kReportedErrorLimit and kScriptTriggered all equal 3000. Range
        /// checks against either limit also catch kScriptTriggered, and two of these names cannot
        /// be separate labels in one switch.
        /// </summary>
        kUnsuppressedStart = 3000,
        kReportedErrorLimit = 3000,
        kScriptTriggered = 3000,
        kInMultiStageStep = 3001,
        kThemeInUse = 3100,
        kWarnSaveUnsavedScripts = 3298,
        kWarnRevertRecord = 3300,
        kWarnRevertRequest = 3301,
        kWarnDeleteFoundSet = 3302,
        kWarnDeleteAll = 3303,
        kWarnDeleteRecord = 3304,
        kWarnDeleteRelatedRecord = 3305,
        kWarnFindMode = 3306,
        kWarnRelookup = 3307,
        kWarnReplaceAll = 3308,
        kWarnCommitRecord = 3310,
        kWarnLayoutChange = 3311,
        kObjectLocked = 3312,
        kScriptLocked = 3313,
        kScriptLockedByCatalog = 3314,
        kScriptsLocked = 3315,
        kWarnClearFindRequests = 3316,
        kWarnRestoreFromHibernation = 3317,
        kWarnUndoPastLastSavedPoint = 3318,
        kWarnDefaultLayoutViewChange = 3319,
        kWarnLimitedFieldAccess = 3354,
        kWarnInvalidContainerMapping = 3355,
        kWarnExportSortOrderChanged = 3356,
        kWarnCRCv2FileFormatChange = 3435,
        kWarnAuthorizeOpenFile = 3436,
        kFileMustBeLocal = 3437,
        kErr_CantDeleteGuestAccount = 3457,
        kErr_InvalidScriptStep = 3702,
        kErr_MissingEndifEndLoop = 3703,
        kErr_InvalidPassword = 3851,
        kErr_AtLeastOneOrientationNeeded = 3959,
        /// <summary>
        /// Shares 3960 with kWarnUnsavedThemeChanges. Comparing against either name matches both
        /// outcomes.
        /// </summary>
        kFileCannotBeCreateOnCloud = 3960,
        kFileFileAlreadyExistsOnCloud = 3961,
        kErrCreateCloudDownload = 3962,         //The new hosted file could not be created from the downloaded template.
        kErr_MustHaveFieldSelected = 4100,
        kErr_PlugInExceptionCaught = 4101,
        kWarn_LibraryObjectExists = 4102,
        kTransferPath = 4103,
        kTransferFile = 4104,
        kDiskFullExtInfo = 4105,
        kTargetBaseDirectoryInvalid = 4106,
        kTargetBaseDirectoryCantCreate = 4107,
        kODBCNothingToDisconnect = 4506,
        kODBCMissingUserPassword = 4507,
        kODBCErrorNoData = 4508,
        kPartialTextDisplayedInActive = 4603,
        kSaveAsReferenceFileMissingLayout = 4700,
        kSaveAsReferenceFileMissingRecords = 4701,
        kSaveAsReferenceFileWindowsLocked = 4702,
        kXMLPackageAppearsInvalid = 4710,
        /// <summary>
        /// Shares 4820 with kWarnWebView2AccessMicrophone. An error and a warning therefore have
        /// the same number.
        /// </summary>
        kErrInvalidAPIKey = 4820,
        /// <summary>
        /// Start and end mark a band of codes without named members in between. Any value from 5000
        /// to 5499 is a valid DBError when cast from an int, even though Enum.IsDefined returns
        /// false for it.
        /// </summary>
        kCustomErrorRangeStart = 5000,
        /// <summary>
        /// Inclusive end of the band. For example, (int)code &gt;= 5000 &amp;&amp; (int)code &lt;=
        /// 5499 covers all 500 values.
        /// </summary>
        kCustomErrorRangeEnd = 5499,
        kDataDeferred = 7100,
        kLockNotPresent = 8000,
        kLockMustWait = 8001,
        kLockCanceled = 8002,
        kLockConflict = 8003,
        kLockSchemaNotSynced = 8005,
        kLockInvalidUpgradeType = 8006,
        kWarningPoorName = 8200,
        kJoinGraphCycle = 8201,
        kInvalidSelfJoin = 8202,
        kInvalidJoinFields = 8203,
        kTooManyTables = 8204,
        kCircularValueListDef = 8205,
        kNonIndexableFieldHOST = 8206,
        kIndexRequired = 8207,
        kCannotChangeFieldType = 8208,
        kSelectFieldfromEachList = 8209,
        kFieldUsedInPrivileges = 8210,
        kNeedToRebuildDependecies = 8211,
        kSyncShadowFieldDupName = 8212,
        kTooManyTempObjects = 8213,
        kInvalidTempTableUsage = 8300,
        kNonMatchingColumns = 8301,
        kInvalidTable = 8302,
        kInvalidScalarQuery = 8303,
        kDdlDuringOpenTransaction = 8304,
        kIndexAlreadyExists = 8305,
        kNoExternalSchemaChange = 8306,
        kCannotLockForUpdate = 8307,
        kBadDefaultValue = 8308,
        kFQLSemanticError = 8309,
        kFQLSyntaxError = 8310,
        kFQLCursorOpen = 8311,
        kFQLCursorClosed = 8312,
        kFQLCursorDeclared = 8313,
        kFQLCursorMissing = 8314,
        kFQLInvalidBaseDirectory = 8315,
        kContinueAuthentication = 8400,
        kHasUserAccounts = 8401,
        kCannotDuplicateAdministrator = 8402,
        kInvalidCreatePrivileges = 8403,
        kOnTimerScriptFailed = 8404,
        kRangeMonitorScriptFailed = 8405,
        kHasUserAccountsUnmodified = 8406,
        kCallbackScriptFailed = 8407,
        kLocalNotificationScriptFailed = 8408,
        kErrVerifyBadLastPage = 8430,
        kErrVerifyPinFailed = 8431,
        kErrVerifyPageNotFree = 8432,
        kErrVerifyNotFirstEntry = 8433,
        kErrVerifyNotLastEntry = 8434,
        kErrVerifyBadPageNumber = 8435,
        kErrVerifyBadPhysLevel = 8436,
        kErrVerifyBadPrevLink = 8437,
        kErrVerifyBadNextLink = 8438,
        kErrVerifyPageOnFreeList = 8439,
        kErrVerifyBadSlotMatrix = 8440,
        kErrVerifyIndexBadData = 8441,
        kErrVerifyIndexBadPrev = 8442,
        kErrVerifyIndexParentBegin = 8443,
        kErrVerifyIndexBad1stLeaf = 8444,
        kErrVerifyRootPageFree = 8445,
        kErrRecoverFixedFreeSpace = 8450,
        kErrRecoverAllZeroHeader = 8451,
        kErrRecoverBadSlotMatrix = 8452,
        kErrRecoverPinFailed = 8453,
        kErrRecoverDuplicatePage = 8455,
        kErrRecoveryPluginMissing = 8459,
        kErrRecoveryDeletedInvalidRecord = 8460,
        kErrRecoveryDeletedInvalidFieldData = 8461,
        kErrRecoveryDeletedInvalidLayoutPart = 8462,
        kErrRecoveryDeleteInvalidObject = 8463,
        kErrRecoveryDeleteInvalidPrivilegeExtension = 8464,
        kErrRecoveryDeleteInvalidRelation = 8465,
        kErrRecoveryDeleteInvalidKeyInScript = 8466,
        kErrRecoveryDeleteLostTable = 8467,
        kErrRecoveryDeletedMemeber = 8468,
        kErrRecoveryDeleteTabPart = 8469,
        kErrRecoveryDeleteTabControlNoPanels = 8470,
        kErrRecoveryDeleteTabControlDamaged = 8471,
        kErrRecoveryCreateNewPanel = 8472,
        kErrRecoveryCreatedTable = 8473,
        kErrRecoveringCreatingField = 8474,
        kErrRecoveryObjectGroup = 8475,
        kErrRecoveryThisItemChanged = 8476,
        kErrRecoveryCalculationModified = 8477,
        kErrRecoveryResetModificationCount = 8478,
        kErrRecoveryIncreaseRepCount = 8479,
        kErrRecoveryTableKeyToUnknown = 8480,
        kErrRecoveryFieldKeyToUnknown = 8481,
        kErrRecoveryDefaultNumberFormat = 8482,
        kErrRecoveryFieldOptionsCorrected = 8483,
        kErrRecoveryMissingMenuItems = 8484,
        kErrRecoveryResetPluginArguments = 8485,
        kErrRecoveryResetFieldFormatting = 8486,
        kErrRecoveryResetTableView = 8487,
        kErrRecoveryResetFieldDataType = 8488,
        kErrRecoveryResetMaxRepetitions = 8489,
        kErrRecoveryResetFieldKey = 8490,
        kErrRecoveryResetKey = 8491,
        kErrRecoveryResetSubMenuKey = 8492,
        kErrRecoveryResetTableKey = 8493,
        kErrRecoveryResetInvalidFunctionCall = 8494,
        kErrRecoveryWarningMain = 8495,
        kErrRecoveryBalanceBeginAndEndFolders = 8496,
        kErrRecoveryUpdatedLastLayoutPartKey = 8497,
        kStaleImportOrderToBeUpdated = 8498,
        kImportMatchMayBeInvalid = 8499,
        kHostFileClosed = 8500,
        kHostFileVerifying = 8501,
        kHostFileTransferring = 8502,
        kHostFileRedirect = 8503,
        kHostFileVersionIncompatible = 8504,
        kHostFileReadOnly = 8505,
        kHostFileDamaged = 8506,
        kHostFileNotFMP = 8507,
        kHostFileUnsupportedLanguages = 8508,
        kHostFileTooManyFiles = 8509,
        kHostFileOutOfResources = 8510,
        kHostFilePermission = 8511,
        kHostFileEncrypted = 8512,
        kHostFileExtendedPrivilegeOff = 8513,
        kHostVersionNotAllowed = 8514,
        kServerCertificateRevoked = 8550,
        kNotInFileBox = 8551,
        kPlugInNotCodeSigned = 8552,
        kPlugInSignatureInvalid = 8553,
        kNoCloudFilesAvailableError = 8554,
        kCoreMLBadParameterType = 8555,
        kCoreMLUnknownParamName = 8556,
        kLetsEncryptCertificateError = 8557,
        kStandbyUploadProhibited = 8558,
        /// <summary>
        /// Placed apart from the 20900 block, yet it follows kParallelMultiTaskHandlerStarted =
        /// 20901 numerically. Check both places before taking 20902 or any nearby number.
        /// </summary>
        kClientCannotEditLayout = 20902, //Current client role (and privilege set) cannot edit layouts. Thrown when attempting to open Layout Mode to edit a layout.
        /// <summary>
        /// The largest value in the list. It still fits in the int underlying type, as does every
        /// other member.
        /// </summary>
        kAgile_TECH_PROTOTYPE_WARN_Error = 32700, //Non-zero value if the Agile Tech Prototype has problems
        
        /// <summary>
        /// These codes fill gaps left in the 400, 600 and 700 blocks above, such as 405 between
        /// kInvalidSort and kInvalidReplace.
        /// </summary>
        kInvalidOmit = 405,         //Omit is only valid in a Find
        kPrinterConnectionLost = 603,   //Printing did not complete because the connection with the printer was lost
        kEPSFHasNoPreview = 706,    //EPSF has no preview
        kGraphicTranslatorMissing = 707,    //Graphic translator cannot be found
        kGraphicImportError = 708,  //Graphics file access (permission?)
        // convert data files
        kImportSourceHasNoData = 731,
        kNotAPictureInsertAsFile = 735,

        // menu command errors
        kSpellError = 900,  //Spell Checker: generic error
        kSpellDictionaryMissing = 901,  //Spell Checker: Main spelling dictionary not installed
        kSingleUserCommand = 903,   //Illegal command for single-user files [commit record, revert record]
        kNoActiveFieldSelected = 905,   //No active field selected (a command can be performed only if there is an active field)
        kSharedFileCommand = 906,   //Illegal command for shared files [delete portal record]

        kSpellLoad = 920,   //Spell Checker: Error loading selected spell checker dictionaries.
        kSpellEditUserDict = 921,   //Spell Checker: Error opening user dictionary for edit.
        kSpellCantFindUserDict = 922,   //Spell Checker: Error finding user dictionary.
        kSpellUserDictReadOnly = 923,   //Spell Checker: User dictionary is read only.


        // Mapped Errors
        kErr_DamagedFile = 2000,    //Damaged file
        kErr_RecordsLockedSkipped = 2002,   //Another user has records locked, modify skipped
        kErr_RecordsLockedAborted = 2003,   //Another user has records locked, modify aborted
        kErr_RecordPrivilegesAborted = 2004,    //Privileges to the record do not exist
        kErr_TranslatorMemoryErr = 2006,    //At least one record was not converted because record size exceeded 256,000 row limit for Excel version 5.0 or earlier
        kErr_CannotAccessPrintOptions = 2011,   //Print options not available
        kErr_PrinterNotConnectedToPort = 2012,  //Print & PDF Failure
        kErr_TextLimit = 2013,  //Style has too many attributes
        kErr_NoPluginAllowed = 2021,    //Plugin not allowed
        kErr_NoNewDatabases = 2022, //New databases not allowed
        kErr_BatchFile_WrongFileType = 2030,    //Batch file info wrong file type. Try a plugin update.
        kErr_BatchFile_DataTruncated = 2031,    //Batch file info data was truncated. Try a plugin update.
        kErr_BatchFile_NoFilesFound = 2032, //No batch files were found
        kErr_InvalidDataTypeWithMessage = 2033, //Input must be a negative or positive integer or zero.
        kMultipleNoFieldWriteAccessFind = 2037,	//Fields in Find request are not modifiable
        /// <summary>
        /// Text shown for this code holds a %d placeholder, so the count of fields must be supplied
        /// when the message is formatted.
        /// </summary>
        kMultipleNoFieldWriteAccess = 2038, //There are %d fields in the find request which are not modifiable. From the Field Results pane, double-click on each highlighted field to make the change.
        kUnsupportedFieldType = 2039,   //Fields of this type are not supported
        kTemplateLanguageComponentMissing = 2041,
        kThemeLanguageComponentMissing = 2042,
        kReadOnlyFileParam = 2044,
        kUploadFileAlreadyHosted = 2062,
        kSpellLoadUserDict = 2999,

        kBaseDirectoryCantEdit = 3004,  //BaseFileDir: Base file folder in use; replacement not allowed
        kBaseDirectoryCantDelete = 3005,    //BaseFileDir: Base file folder being used; replacement not allowed

        kErr_FieldUsedInFormula = 3050, //Field capacity exceeded in the calculation formula. Try deleting text, comments or carriage returns or splitting the calculation across more than one field. (also used for lack of privileges when attempting to Import Field Definitions)
        kParameterMissing = 3051,
        kErr_FieldUsedInRelationship = 3052,    //Field has been used in a relationship
        kErr_InvalidFieldName = 3053,   //Invalid field name.
        kErr_FieldNameNotUnique = 3054, //Name not unique.
        kErr_ConvertCalcType = 3056,    //Select Calc and a Field Type
        kErr_SelectedFieldTypeInvalid = 3058,   //Selected field type is invalid for this conversion
        kErr_NoValueListDefined = 3155, //Selected field does not have a value list defined. Please define a value list using the field definition dialog.
        kErr_CircularRelationship = 3156,   //Circular relationships are not allowed
        kErr_CannotEditRelationship = 3157, //Cannot edit a relationship used for a portal or non-continuous layout object
        kWarnExpandDates = 3200,    //Warning: date contains character(s) "*" which cannot be translated unambiguously to a Japanese Imperial date.
        kWarnSaveChanges = 3201,    //Save changes?
        kWarnDiscardSchemaChanges = 3202,   //Discard schema changes?
        kWarnConvertToFormula = 3203,   //WarnConvertToFormula 
        kWarnConvertContainer = 3204,   //WarnConvertContainer
        kWarnRepetitionsDoNotMatch = 3205,  //Warn The number of repetitions does not match
        kWarnConvertToGlobal = 3206,    //WarnConvertToGlobal
        kWarnRelationshipsNoIndex = 3207,   //Relationships will not be indexed
        kWarnFieldDelete = 3208,    // Field is used in relationship
        kWarnIncompatibleFields = 3209, //Incompatible fields warning
        kWarnContainerInRelation = 3210,    //Warn for container fields in relation
        kWarnValueListNoIndex = 3211,   //Value lists will not be indexed
        kWarnTableDelete = 3212,    //About to delete table
        kWarnDiscardCatalogChanges = 3213,  //Warn discard catalog changes
        kWarnFieldUsedInScript = 3214,  //Warn field used in script
        kWarnDiscardPrivilegesChanges = 3215,   //Warn discard privileges
        kWarnSpellEditUserDictCancel = 3216,    //Warn: will change user dict
        kWarnSyncronizeShadowTable = 3217,  //Shadow table no longer syncronized
        kWarnShadowTableNameReadOnly = 3218,    //Name of the shadow table can not be edited
        kWarnConvertGlobalToRemote = 3219,  //Convert storage options of globals to remote
        kWarnBaseDirectoryNotAccessible = 3220, //BaseFileDir: Base file folder not accessible
        kWarnBaseDirectoryHasFiles = 3221,  //BaseFileDir: Base file folder already contains files
        kWarnAboutToDeleteAccount = 3222,   //Warning: account in use
        kWarnDeleteMember = 3250,   //Deleting a member of the group
        // Scripts
        kWarnHaltScript = 3252, //Script Exited




        kODBCClearSQLQuery = 3260,  //ODBC: should we clear the existing SQL query in the view

        /// <summary>
        /// The range text holds two %g placeholders, for the lower and upper bounds in that order.
        /// For example, 1 and 10 give "within the range 1-10 inclusive".
        /// </summary>
        kWarnValueMustBeInRange = 3351, //Value must be numerical and within the range %g-%g inclusive
        kWarnHostRemoteFile = 3352, //Cannot specify a host when opening a local file
        kWarnKioskMode = 3353,  //You are about to leave kiosk mode.
        kWarnSaveUnsavedScriptsBeforeClosing = 3360,

        /// <summary>
        /// Boundary value for the warnings listed around it. Members above 3400, such as
        /// kErr_MultipleObjectsLocked = 3401, are past this limit.
        /// </summary>
        kScriptedWarningUpperLimit = 3400,  //Limit of warning messages that can be scripted
        kErr_MultipleObjectsLocked = 3401,  //Multiple objects locked
        kErr_LabelLimit = 3402, //Label setup exceeds maximum size.
        kErr_LabelSize = 3403,  //Label width and height must be a positive size
        kErr_WideLabels = 3404, //Item width (including indents and padding) is greater than printable label size
        kErr_TallLabels = 3405, //Item height (including spacing and padding) is greater than printable label size
        kErr_DefinedButton = 3407,  //Button actions only allowed in Button objects
        kErr_MarginsInvalid = 3408, //Margins or label sizes...and spacings need nonnegative values
        /// <summary>
        /// Example of the bracketed rule: paper 850 wide with margins 50, label 200 and spacing 0
        /// gives (850 - 50) / 200 = 4 columns. A request for more columns triggers this code.
        /// </summary>
        kErr_MarginsTooSmall = 3409,    //Requested number of columns with these margin sizes exceeds printer paper size [number of columns = paper width - margin widths/(label width + spacing between)]

        kErr_LastLayout = 3410, //Cannot delete last layout.
        /// <summary>
        /// With a paste offset of 10, repeated pastes move 10 pixels each time. Objects past the
        /// 1920 border area fall off the layout and lead to this code.
        /// </summary>
        kErr_PasteTooBig = 3411,    //Objects to be pasted would be centered off the layout. [fPasteOffset = 10, fPasteBorderArea = 1920 pixels]
        kErr_UseFieldBorders = 3412,    //Mac platform only, Use field borders and table borders on separate, mutually exclusive tabs in the scripting category
        kWarnLabelsWontFitEvenly = 3413,    //Some of the labels are not evenly placed on the page
        kWarnDeleteLayout = 3414,   //Delete Layout
        kWarnExtendLayout = 3415,   //Expand Layout
        kWarnButtonDelete = 3416,   //Delete Button Object
        kWarnDeletePanelContainer = 3417,   //Delete Tab Control


        kCannotGroupAcrossContainers = 3418,    //Cannot group objects in different panels or conditionals
        kErr_AskRecalcColumnWidths = 3419,  //Recalc Tables widths to fit contents?
        kErr_OneImageinHeaderFooter = 3420, //Header and footer can contain only one static picture and no other objects. Picture is clipped past space reserved for header or footer.
        kErr_GroupsLimit = 3421,    //Exceeds maximum number of groups.
        kErr_SelectSummaryField = 3422, // Select a field to summarize
        kErr_NoBreakFields = 3423,  //You must have at least one break field
        kWarnRevertLayout = 3424,   //Undo Layout change
        kWarnConfirmLayout = 3425,  //Layout is modified; confirm changes
        kWarnSummaryPrint = 3426,   //Summary calculation will be printed

        kErr_ButtonWithPanelContainer = 3427,   //Error - Cannot put a panel inside a button object

        kWarnDeletePanelWithContents = 3428,    //Thiw panel contains objects
        kWarnDeletePanelWithLockedContents = 3429,  //This panel contains objects that are not fully on the panel layout

        kErr_CannotZoomToFit = 3430,
        kErr_FileRefSyntax = 3431,


        kErr_CannotAddToMutilpeGroups = 3432,   //Error - Cannot add a grouped object to another group
        kErr_CannotRemoveItemInContainerObjectFromGroup = 3433, //Cannot remove item with data tracking enabled from group.


        kFileAlreadyAuthorized = 3438,
        kWarnResetUUID = 3439,

        kErr_NoFullAccessPassword = 3450,   //Spec requires secure password
        kWarnDeletePassword = 3451, //Delete Password
        kWarnDeleteGroup = 3452,    //Confirm Delete group
        kWarnServerSecuirtyRequirements = 3453, //Server security requirements are not met.
        kWarnAdminWithEmptyPassword = 3454, //Admin with empty password
        kWarnSaveChangesOnSwitchAdminUI = 3455, //Save changes made in sharing dialog?
        kWarnGuestPasswordIsAdmin = 3456,   //Guest account has administrator password
        kErr_CantDeleteBuiltinPrivileges = 3458,    //Cannot delete built-in privilege sets
        kErr_CantDeleteBuiltinExtPrivileges = 3459, //Cannot delete built-in extended privileges
        kWarnOverrideAuthenticationOrder = 3460,    //Override authentication order

        kErr_NotAdministrator = 3461,       //Server error provider : User is not an administrator
        kErr_NotAccountManager = 3462,      //Server error provider : User is not an account manager
        kErr_NetConnectionLostInManageSecurity = 3463,  //Netword connection lost error when manage security is open
        kErr_FMIDLockout = 3464,            //Server error Provider : FMID has had too many failed attempts 
        kErr_FMIDLockoutManageAccounts = 3465,  //Server error Provider : FMID has had too many failed attempts, while the manage securityu login is open



        kErr_NoPreferenceAccess = 3551, //No Preference Access


        kErr_ChangedUI_Language = 3553, //Changed language in UI Preferences

        kWarnClearDialogs = 3554,   //Disable dialogs and error messages in the Preferences dialog is clear, while there is a loging dialogs exist

        kErr_IncorrectInstall = 3555,   //Incorrect installation! Even you encounter this error, do not quit and restart.


        // Layout Errors
        kErr_InvalidLeftIndent = 3600,
        kErr_InvalidRightIndent = 3601,
        kErr_InvalidFirstIndent = 3602,
        kErr_DuplicateTab = 3603,
        // Script Errors
        kErr_InvalidScriptName = 3704,
        kErr_FeatureNotAvailableOnOS = 3705,
        kErr_ModifyCollapsedScriptStepsSection = 3706,

        // Section Errors
        kErr_LastPart = 3750,
        kErr_SummaryPartExists = 3751,
        kErr_PartOrder = 3752,
        kErr_GrandSummary = 3753,
        kWarnDeletePart = 3754,
        // Invalid Data/ Number Format Errors
        kErr_BadFieldFormat = 3800, //Invalid field format
        kErr_MaximumRepetitions = 3801, //Exceeds maximum number of repetitions.
        kErr_InvalidEndRepetition = 3802, // You must select a repetition number greater than the starting repetition number.

        kErr_NoFieldActive = 3850,  //No field active
        kWarnAutoCompleteSingleSelection = 3860,
        kWarnAutoCompleteMultiSelection = 3861,
        //Record and Find Request Errors
        kErr_ExportContainerField = 3900,
        kErr_ImportMoreDataError = 3902,
        kErr_ImportLessDataError = 3903,
        kErr_OLEExtensionMissing = 3905,
        kErr_InvalidSQLQuery = 3906,
        kErr_InvalidPasteAs = 3950,
        kErr_TextLength = 3951,
        kErr_ReconvStringTooLong = 3954,    //Reconversion unavailable while editing on this field (external XD formula string too big)
        kErr_ReconvStringInvalid = 3955,    //Reconversion unavailable on this field (invalid external XD formula string data)
        kErr_BaseDirectoryOverflow = 3956,
        kErr_LastFilter = 3957,      //Cannot delete last filter
        kErr_AtLeastOneBarCodeNeeded = 3958,  //At least one barcode orientation needed
        kWarnUnsavedThemeChanges = 3960,
        // Network Errors
        kErr_CannotNetwork = 4000,  // can't turn on network. Problem was % d (eg unable to open IP port 5003)
        kErr_SameFileName = 4001,
        kErr_DuplicateFileName = 4002,
        kErr_CannotMakeChanges = 4003,
        kErr_CannotCreateTemplateDir = 4004,
        kErr_InstallFastUserCodeConflict = 4008,
        // Help, Assistant Errors>
        kErr_HelpNeedsInternet = 4049,
        kErr_DuplicateFieldInSort = 4052,   //Duplicate field in sort order

        kDuplicateFieldInGroup = 4053, //Duplicate field in group order
        // kErr : Calc Editor Dialog Errors
        kErr_CFExpressionLength = 4060,
        // Auto Login
        kWarnAutoLogin = 4159,
        //Convert, Import Data files
        kImportRecordsResultAlert = 4200,

        //ODBC Datasource
        kODBCSQLStatementMustContainTable = 4500,
        kODBCEnterAnSQLQuery = 4501,
        kODBCSelectTableBeforeOp = 4502,
        kODBCSQLStatementNotAllowed = 4503,
        kODBCEnterAValue = 4504,
        kODBCSelectTableBeforeSelect = 4505,

        // MiraLor Developer Tool errors and warnings
        // User Messages - creating .fp7 files (instead of making a fmp utility)
        kErrFMDTUIopenFile = 4529,
        kErrFMDTUIbadRuntName = 4530,
        kErrFMDTUIsettingsLoadFail = 4531,
        kErrFMDTUIfilenameDot = 4532,
        kErrFMDTUIbadNewName = 4533,
        kErrFMDTUInoActiveAccounts = 4534,
        kErrFMDTdestFolderReadOnly = 4535,
        kErrFMDTproblemCreatingFileOpen = 4536,
        kErrFMDTUIdupFile = 4537, // duplicate file
        kErrFMDTUIoptCnflctNoScripts = 4538,
        kErrFMDTUIoptCnflctNoFMExt = 4539,
        kErrFMDTUIoptCnflctNoRunt = 4540,
        kErrFMDTMakeRuntMissingStuff = 4541,
        kErrFMDTUIbadRuntExtension = 4542,
        kErrFMDTUImissFileOnSettings = 4543,
        kErrFMDTUImissPrimeFileOnSettings = 4544,
        kErrFMDTUImissImageFileOnSettings = 4545,
        kErrFMDTUI_EAR_OptionNotCompatible = 4556,
        kErrFMDTUI_EAR_EARPasswordMissing = 4557,
        kErrFMDTUI_EAR_DecryptionPWMissing = 4558,
        kErrFMDTUI_EAR_PWWrong = 4559,
        kErrDDRDeleteReportFiles = 4560,
        kErrDDRCannotDeleteReportFiles = 4561,
        kErrFMDTUI_EAR_SettingsLoadedWarning = 4575,
        kErrFMDTUI_EAR_SharedIDRequired = 4576,

        /// <summary>
        /// Numbered 4546 to 4552, inside the 4529 to 4576 developer-tool range declared above it.
        /// Numbers in that range are not in declaration order.
        /// </summary>
        kErrRunt_PrimaryFileMissing = 4546,
        kErrRunt_PrimaryFileBad = 4547,
        kErrFMDTUIemptyBindingKey = 4548,
        kErrFMDTUIinvalidDelay = 4549,
        kBatchOpenNotValidFolder = 4550,
        kBatchOpenCancel = 4551,
        kBatchOpenError = 4552,

        kCantDeleteStandardMenuSet = 4555,  //Cannot delete essential menu collection

        // Spell Checker - Spell Checker Dialogs
        kSpellImportComplete = 4601,    //Spell Checker: User dictionary import complete.
        kSpellExportComplete = 4602,    //Spell Checker: User dictionary export complete.

        kSpellCantCreateUserDict = 4650,    //Couldn't create user dictionary
        kSpellCannotAddUserWord = 4651,     //Cannot add word. The user dictionary may in use by another application or is write protected.
        kSpellWordAlreadyInDict = 4652,     //Cannot add word. It's a main dictionary word or already in user dictionary.
        kSpellImportFileNotFound = 4653,    //The file name for the selected spell defaults is not found.
        kSpellImportFile = 4654,            //Import file error.
        kSpellExportFile = 4655,            //Export file error.
        kSpellImportFileInvalid = 4656,     //Import file does not contain a valid user dictionary.
        kSpellImportFull = 4657,            //There is not enough words to complete the dictionary import.

        kWarnSharingChangesNotAffectCurClients = 4660, //Warning: sharing changes do not affect current clients

        //  PDF UI Error
        kSaveAsPDFInvalidPageRange = 4680,

        kApplicationExpired = 4684,                 //Trial Period Ended. This copy of MiraLor Pro is an evaluation version provided for a limited trial period only. You must use a valid license key to continue using MiraLor
        kInvalidLicenseKey = 4685,                  //Invalid License Key
        kActivationInitializationFailed = 4686,     //Activation initialization failed. This copy of the application will run in trial mode. To activate, please quit all open documents and tools and try launching the application again.
        kUpdateNotificationNoInternetErr = 4687,    //MiraLor update notification: No internet connection
        kUpdateNotificationErr = 4688,              //MiraLor update notification: Unexpected error with acquiring update notification information
        kNoUpdateNotificationNeeded = 4689,         //No update required. A newer version is already installed.
        kStartupError = 4690,                       //There was a problem starting MiraLor
        kStartupLicenseError = 4691,                //Activation required. Please activate MiraLor
        kUserNameRequired = 4692,
        kConfirmResetQuickFind = 4693,
        kSuggestResetQuickFind = 4694,
        kConfirmResetTableView = 4695,
        kItemNameRequired = 4703,
        kUploadFileClose = 4704,
        /// <summary>
        /// 4700 to 4702 and 4710 are declared earlier, so this 4703 to 4709 run interleaves with
        /// them.
        /// </summary>
        kUploadRemoteFolderCreateFailed = 4705,
        kErrFMSNoUploadAccessForAccount = 4706,
        kErrTestServerNoUploadAccessForAccount = 4707,
        kUploadFileCloseFailed = 4708,
        kUnsupportedSVG = 4709,
        kEncryptionComplete = 4800,
        kEncryptionBadHint = 4801,
        kNoCloudsAvailableError = 4802,
        kWarnPOACalcDelete = 4804,
        kWarnDeleteFavoriteHost = 4805,
        kWarnReconnectFailed = 4806,
        kErrWebView2NotInstalled = 4807,
        kInProductNotificationNoInternetErr = 4808,     //In-product notification: No internet connection
        kInProductJsonFileDownloadFailedErr = 4809,     //In-product notification File Download Failed
        kInProductJsonFileURLInvalidErr = 4810,         //In-product notification File URL is invalid
        kInProductJsonFileParseErr = 4811,              //In-product notification File Parse Error
        kWarnClearDBCache = 4812,                       //Confirm clear all DB cache.
        kWarnCloseAllOpenFiles = 4813,                  //Confirm close all open files.
        kUpgradeCertNeedsConvert = 4814,                //Upgrade notice that CertChain will be converted during upgrade and cannot be downgraded.
        kErrSwitchingBelradorStudioAccountsNotAllowed = 4815, //An AI Account already uses this Belrador ID host. Switching an existing account to a different Belrador ID is not allowed.
        kWarnMagnoliaMigrateTable = 4816,
        kInfoUnMagnoliaMigrateTable = 4817,
        kNotifyTableMigratedIntoStudio = 4818,
        kWarnWebView2AccessCamera = 4819,
        /// <summary>
        /// Equals kErrInvalidAPIKey. A handler that switches on 4820 cannot tell a microphone
        /// prompt from an invalid key.
        /// </summary>
        kWarnWebView2AccessMicrophone = 4820,
        kWarnWebView2AccessMicrophoneAndCamera = 4821,
    };
}
