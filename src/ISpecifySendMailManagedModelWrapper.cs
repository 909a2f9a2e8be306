/*
 * Extends ICalcValidationWrapper with a mail dialog model. It covers popup label strings and
 * boolean mail options keyed by FMEnums.MailSettings. It also covers an attachment list addressed
 * by int index with a separate apply call, and calculation helpers that return edited text through
 * ref strings.
 */
using System;

namespace WindowsUI
{
    public interface ISpecifySendMailManagedModelWrapper : ICalcValidationWrapper
    {
    string GetDialogTitle();
    string GetOkButtonTitle();
    void InitMailEncoding();
    bool SetSMTPOptions();
    bool SetOAuthAuthentication();
    string GetViaPopup_EmailClient();
    string GetViaPopup_SMTPServer();
    string GetViaPopup_OAuthAuthentication();
    string CalcPopup_SpecifyEmailAddresses();
    string CalcPopup_SpecifyFieldName();
    string CalcPopup_SpecifyCalculation();
    string CalcPopup_InsertTextFromFile();

    // options
    bool GetMailOption(FMEnums.MailSettings mailOption);
    void SetMailOption(FMEnums.MailSettings mailOption, bool toThis);
    bool IsDefiningScriptStep();

    // attachments
    bool SelectAttachFile();
    /// <summary>
    /// Attachment calls index from the list whose count this returns.
    /// </summary>
    int GetAttachmentListCount();
    string GetAttachmentFileName(int index);
    /// <summary>
    /// Sizes come back both as long values and as strings, for the total and for each attachment.
    /// </summary>
    long GetAttachmentTotalSize();
    string  GetAttachmentTotalSizeString();
    long GetAttachmentFileSize(int index);
    string GetAttachmentFileSizeString(int index);
    void DeleteAttachment(int index);
    void ApplyAttachmentChanges();

    // calculations
    bool SpecifyField(ref string fldString);
    bool GetTextFromFile(ref string intoHere);
    /// <summary>
    /// Takes an FMEnums.MailCalculations context and an IntPtr parent, and updates inOutAddys in
    /// place through ref.
    /// </summary>
    bool GetAddressRecips(FMEnums.MailCalculations ctx, ref string inOutAddys, IntPtr parent);
    int GetNumberOfCalcEdits();
    }
}
