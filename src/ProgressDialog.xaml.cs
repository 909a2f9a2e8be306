/*
 * Shows a progress window whose title, mode and range are read from the model once the window
 * source exists; after that, a DispatcherTimer polls the model every 100 ms for the description,
 * button text and value. Closing stops the timer, and after the window has closed the model
 * receives OnWindowClosed(1).
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace WindowsUI {

    public partial class ProgressDialog : FMWindow
    {
        /// <summary>
        /// Dialog identifier handed to the FMWindow base constructor.
        /// </summary>
        private const int IDD_RECONNECT_PROGRESS = 14121;

        private IProgressManagedModel mModel = null;

        public ProgressDialog(IProgressManagedModel model) : base(IDD_RECONNECT_PROGRESS, true, false, false, null)
        {
            InitializeComponent();
            mModel = model;
        }

        /// <summary>
        /// Mode 0 gives an indeterminate bar; any other mode reads a range, which stays 0 to 100 if
        /// the model leaves the refs unchanged. The direct UpdateProgress call fills in values
        /// before the first tick.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e); 

            string title = "";
            mModel.GetWindowTitle(ref title);
            Title = title;
 
            int mode = mModel.GetProgressMode();
            if (mode == 0)
            {
                pbProgress.IsIndeterminate = true;
            }
            else
            {
                pbProgress.IsIndeterminate = false;

                // set the progress bar range
                int minValue = 0, maxValue = 100;
                mModel.GetProgressRange(ref minValue, ref maxValue);
                pbProgress.Minimum = minValue;
                pbProgress.Maximum = maxValue;
            }

            UpdateProgress(this, e);
            SetupUpdateTimer();
        }

        /// <summary>
        /// Reuses an existing timer, so the Tick handler is attached only once per timer instance.
        /// </summary>
        private void SetupUpdateTimer()
        {
            // start the update timer    
            if (mUIUpdateTimer == null)
            {
                mUIUpdateTimer = new DispatcherTimer();
                mUIUpdateTimer.Tick += UpdateProgress;
                mUIUpdateTimer.Interval = TimeSpan.FromMilliseconds(100);
            }
            mUIUpdateTimer.Start();
        }

        /// <summary>
        /// The value is set only in determinate mode; desc is reused for the text of button slot 0.
        /// </summary>
        private void UpdateProgress(object sender, EventArgs e)
        {
            string desc = "";

            // update the progress description
            mModel.GetProgressDescription(ref desc);
            tbDescription.Text = desc;

            // update the button name
            mModel.GetButtonText(0, ref desc);
            btnClose.Content = desc;

            // update the progress
            if (!pbProgress.IsIndeterminate)
            {
                pbProgress.Value = mModel.GetCurrentProgress();
            }
        }

        private void ShutdownUpdateTimer()
        {
            if (mUIUpdateTimer != null)
            {
                mUIUpdateTimer.Stop();
                mUIUpdateTimer = null;
            }
        }

        /// <summary>
        /// The timer is stopped as closing begins, so no tick polls the model after that.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);

            ShutdownUpdateTimer();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            mModel.OnWindowClosed(1);
        }

        protected void OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

		/// <summary>
		/// Created by SetupUpdateTimer and set back to null by ShutdownUpdateTimer.
		/// </summary>
		private DispatcherTimer mUIUpdateTimer = null;
	}
}
