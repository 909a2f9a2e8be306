/*
 * Checks the upload row's derived flags and its model calls against a fake upload model. The fake
 * records every call and answers defaults unless a test tells it otherwise, so UploadStarted is
 * false by default. Item builds a row with file id 7 and lets each test vary only the error state,
 * the upload state and the encrypted-open flag. The constants give readable names to the state
 * codes as this file uses them.
 */
using System.Collections.Generic;
using Xunit;

namespace WindowsUI.Tests
{
    public class UploadingFileItemTests
    {
        private const int Ok = 0, Warning = 1, Error = 2;
        private const int NotUploaded = 0, NotAllowed = 1, Uploading = 2, Finished = 3, Cancelled = 4;

        /// <summary>
        /// xUnit creates a new class instance for each test, so each test starts with a fresh fake
        /// and an empty Calls list.
        /// </summary>
        private readonly ICommonUploadModel model = Fake.Of<ICommonUploadModel>();

        private UploadingFileItem Item(int errorState = Ok, int uploadState = NotUploaded, bool canOpenEncrypted = true) =>
            new UploadingFileItem(7, this.model, "a.db", "", true, uploadState, true, 0, errorState, true, "", false, false, canOpenEncrypted);

        [Fact]
        public void ErrorStateDecidesWhetherTheRowMayProceed()
        {
            var item = this.Item(Error);
            Assert.True(item.IsError);
            // An error blocks proceeding, the upload checkbox and the open-with checkbox.
            Assert.False(item.OkToProceed);
            Assert.False(item.EnableUploadCheckbox);
            Assert.False(item.ShowOpenWithProCheckBox);

            item.ErrorState = Warning;
            // A warning still lets the row proceed and upload, but keeps the open-with checkbox
            // hidden.
            Assert.True(item.IsWarning && item.OkToProceed && item.EnableUploadCheckbox);
            Assert.False(item.ShowOpenWithProCheckBox);

            item.ErrorState = Ok;
            Assert.True(item.ShowOpenWithProCheckBox);
            // The open-with checkbox needs both an Ok state and permission to open encrypted
            // files.
            Assert.False(this.Item(Ok, canOpenEncrypted: false).ShowOpenWithProCheckBox);
        }

        [Fact]
        public void UploadCheckboxIsDisabledOnceTheUploadStarted()
        {
            // When the model reports that the upload has started, the checkbox is disabled even on
            // a fresh Ok row.
            Fake.Of(this.model).Answer("UploadStarted", a => true);
            Assert.False(this.Item().EnableUploadCheckbox);
        }

        [Fact]
        public void StateSettersRaiseTheDerivedNamesEvenWhenUnchanged()
        {
            var item = this.Item();
            var raised = new List<string>();
            item.PropertyChanged += (s, e) => raised.Add(e.PropertyName);
            // Assigning the value the row already holds still raises all five derived names, in
            // this order.
            item.ErrorState = Ok;
            Assert.Equal(new[] { "IsError", "IsWarning", "OkToProceed", "EnableUploadCheckbox", "ShowOpenWithProCheckBox" }, raised);
            raised.Clear();
            item.UploadState = NotUploaded;
            Assert.Equal(new[] { "NotUploaded", "JustAdded", "Uploading", "Finished", "Cancelled", "NotAllowed", "EnableUploadCheckbox" }, raised);
        }

        [Fact]
        public void ARefreshedEncryptedOpenFlagRefreshesTheOpenWithProCheckBox()
        {
            var item = this.Item(canOpenEncrypted: false);
            var raised = new List<string>();
            item.PropertyChanged += (s, e) => raised.Add(e.PropertyName);
            // Changing the permission alone must refresh the open-with checkbox, since it depends
            // on that flag.
            item.CanOpenEncryptedFiles = true;
            Assert.Contains("ShowOpenWithProCheckBox", raised);
            Assert.True(item.ShowOpenWithProCheckBox);
        }

        [Fact]
        public void IncludedAndOpenHostedTellTheModelOnlyOnARealChange()
        {
            var item = this.Item();
            var raised = new List<string>();
            item.PropertyChanged += (s, e) => raised.Add(e.PropertyName);
            // Setting both to true changes nothing, which shows that Item already leaves both
            // true. The model gets no call and no event is raised.
            item.Included = true;
            item.OpenHosted = true;
            Assert.Empty(Fake.Of(this.model).Calls);

            item.Included = false;
            item.OpenHosted = false;
            var calls = Fake.Of(this.model).Calls;
            Assert.Equal("CheckFile", calls[0].Name);
            // Each real change passes the row's id 7 and the new value, one model call per setter,
            // in the order the setters ran.
            Assert.Equal(new object[] { 7, false }, calls[0].Args);
            Assert.Equal("SetOpenHosted", calls[1].Name);
            Assert.Equal(new object[] { 7, false }, calls[1].Args);
            Assert.Equal(new[] { "Included", "OpenHosted" }, raised);
        }
    }
}
