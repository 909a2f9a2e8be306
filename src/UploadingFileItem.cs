using System.ComponentModel;

namespace WindowsUI
{
    // Implements a WPF list item for uploading files and folders
    public class UploadingFileItem : INotifyPropertyChanged
    {
        // statuses visible to WPF binding system
        public ICommonUploadModel mModel;
        private int index = 0;
        private int errorState = (int)errorStates.kOkState;
        private int uploadState = (int)uploadStates.kNotUploaded;
        private string statusStr = "";

        // true iff we should display a special spinner image instead
        // of a progress bar
        private bool isProgressIndeterminate = false;

        // True iff we are in the proper state to open this file or folder
        private bool isFileOpenable = false;

        // True iff we are in the proper state to open an encrypted file
        private bool canOpenEncryptedFiles = false;

        // Next are fields corresponding to the WPF bindings above we must
        // notify the system have been modified:
        private string uploadStatusStr = null;
        public bool included = false, openHosted = true;
        public int progress = 0;
        public event PropertyChangedEventHandler PropertyChanged;

        // Notify the WPF system that this.Name = value
        protected void Notify(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        /*
         * Bindable properties, with getter and setter calls to the upload
         * business logic model implemented by ICommonUploadModel
         */

        // status flags for pre-upload stages
        private enum errorStates
        {
            kOkState,
            kWarningState,
            kErrorState
        };
        public int ErrorState
        {
            get { return errorState; }
            set {
                // Notifications fire even when the value is unchanged, so setting the same state
                // still makes bindings re-read every derived flag below.
                if (errorState != value)
                {
                    errorState = value;
                }
                // Each name here is a computed property that reads errorState; leaving one out
                // would leave its binding stale after the change.
                Notify("IsError");
                Notify("IsWarning");
                Notify("OkToProceed");
                Notify("EnableUploadCheckbox");
                Notify("ShowOpenWithProCheckBox");
            }
        }

        // status flags for starting, uploading, cancelling, and finishing
        private enum uploadStates
        {
            kNotUploaded,
            kNotAllowToUpload,
            kCurrentlyUploading,
            kFinishedUploading,
            kCancelledUploading
        }
        public int UploadState
        {
            get { return uploadState; }
            set {
                // As with ErrorState, the derived names below are raised on every set, including a
                // set to the current value.
                if (uploadState != value)
                {
                    uploadState = value;
                }
                // These names all read uploadState; EnableUploadCheckbox is raised here too, since
                // it shares a name with the ErrorState set.
                Notify("NotUploaded");
                Notify("JustAdded");
                Notify("Uploading");
                Notify("Finished");
                Notify("Cancelled");
                Notify("NotAllowed");
                Notify("EnableUploadCheckbox");
            }
        }

        // true iff this item is encrypted with a passphrase
        public bool Encrypted { get; set; }
        // If true, show the openWithProCheckbox States for an item
        public bool ShowOpenWithProCheckBox
        {
            // Raised from the ErrorState and CanOpenEncryptedFiles setters, the values it reads.
            get { return CanOpenEncryptedFiles && OkToProceed && !IsWarning;  }
        }

        // common status
        public string Filename { get; set; }
        public string StatusStr
        {
            get { return statusStr; }
            set {
                if (statusStr == value) return;
                statusStr = value;
                Notify("StatusStr");
            }
        }
        // True iff we should display a special spinner image instead
        // of a progress bar
        public bool IsProgressIndeterminate 
        {
            get { return isProgressIndeterminate; }
            set
            {
                if (isProgressIndeterminate == value) return;
                isProgressIndeterminate = value;
                Notify("IsProgressIndeterminate");
            }
        }
        // True iff we are in the proper state to open this file or folder
        public bool IsFileOpenable
        {
            get { return isFileOpenable; }
            set
            {
                if (isFileOpenable == value) return;
                isFileOpenable = value;
                Notify("IsFileOpenable");
            }
        }
        // True iff we are in the proper state to open an encrypted file
        public bool CanOpenEncryptedFiles
        {
            get { return canOpenEncryptedFiles; }
            set
            {
                if (canOpenEncryptedFiles == value) return;
                canOpenEncryptedFiles = value;
                Notify("CanOpenEncryptedFiles");
                Notify("ShowOpenWithProCheckBox");
            }
        }

        // Status before uploading starts
        public string UploadStatusStr
        {
            get { return uploadStatusStr; }
            set
            {
                if (uploadStatusStr == value) return;
                uploadStatusStr = value;
                Notify("UploadStatusStr");
            }
        }
        public bool IsError { get { return errorState == (int)errorStates.kErrorState; } }
        public bool IsWarning { get { return errorState == (int)errorStates.kWarningState; } }
        public bool OkToProceed { get { return errorState != (int)errorStates.kErrorState; } }
        /// <summary>
        /// Also reads mModel.UploadStarted(), so mModel must be non-null before any binding
        /// evaluates this; a change in the model's started state is only seen when ErrorState or
        /// UploadState is set.
        /// </summary>
        public bool EnableUploadCheckbox { get { return this.errorState != (int)errorStates.kErrorState && !mModel.UploadStarted(); } }

        // Status after uploading starts
        public bool Uploading { get { return uploadState == (int)uploadStates.kCurrentlyUploading; } }
        public bool NotUploaded { get { return uploadState == (int)uploadStates.kNotUploaded;  } }
        public bool Finished { get { return uploadState == (int)uploadStates.kFinishedUploading; } }
        /// <summary>
        /// Items refused for upload still count as just added, so they are shown alongside
        /// not-yet-uploaded ones.
        /// </summary>
        public bool JustAdded { get { return uploadState == (int)uploadStates.kNotUploaded || uploadState == (int)uploadStates.kNotAllowToUpload; } }
        public bool Cancelled { get { return uploadState == (int)uploadStates.kCancelledUploading; } }
        public bool NotAllowed { get { return uploadState == (int)uploadStates.kNotAllowToUpload; } }

        // Various statuses
        public bool Included
        {
            get { return included; }
            set {
                // The early return keeps a repeated UI write from calling CheckFile again with the
                // same value.
                if (included == value) return;
                included = value;
                Notify("Included");
                // index identifies this item to the model; it is set only in the constructors and
                // never updated, so the model must keep the same numbering.
                mModel.CheckFile(index, value); // Update the business logic
            }
        }
        public bool OpenHosted
        {
            get { return openHosted; }
            set {
                if (openHosted == value) return;
                openHosted = value;
                Notify("OpenHosted");
                // Same pattern as Included: the model is told only on a real change.
                mModel.SetOpenHosted(index, value); // Update the business logic
            }
        }
        public int Progress
        {
            get { return progress; }
            set {
                if (progress == value) return;
                progress = value;
                Notify("Progress");
            }
        }

        /* Constructors */
        public UploadingFileItem(int idx, ICommonUploadModel Model, string file, string sta, bool inc,
                                 int upSta, bool open, int prog, int errState, bool encr,
                                 string progressLabel, bool progressIndeterminate, bool fileOpenable,
                                 bool canOpenEncryptedFiles)
        {
            // Fields are written directly rather than through the Included and OpenHosted setters,
            // so construction never calls back into the model.
            index = idx;
            mModel = Model;
            Filename = file;
            statusStr = sta;
            included = inc;
            uploadState = upSta;
            openHosted = open;
            progress = prog;
            errorState = errState;
            Encrypted = encr;
            // These go through setters, but no handler can be attached before the constructor
            // returns, so the Notify calls have no effect here.
            UploadStatusStr = progressLabel;
            IsProgressIndeterminate = progressIndeterminate;
            IsFileOpenable = fileOpenable;
            CanOpenEncryptedFiles = canOpenEncryptedFiles;
        }

        /// <summary>
        /// Defaults: included, open hosted, not uploaded, no error, zero progress.
        /// </summary>
        public UploadingFileItem(int idx, ICommonUploadModel Model, string file)
        {
            index = idx;
            mModel = Model;
            Filename = file;
            statusStr = "";
            included = true;
            uploadState = (int)uploadStates.kNotUploaded;
            openHosted = true;
            progress = 0;
            errorState = (int)errorStates.kOkState;
            Encrypted = false;
            UploadStatusStr = "";
            IsProgressIndeterminate = false;
            // canOpenEncryptedFiles is not assigned and keeps its initializer, false.
            IsFileOpenable = false;
        }
    }
}
