using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace WindowsUI.Scripting
{
    /// <summary>
    /// The data viewer pane, shown in the debugger and in its own window. The host shows the
    /// current and watch values itself when it is asked to update the viewer; this control asks for
    /// that when it becomes visible and offers the script's authenticate button where it is shown.
    /// </summary>
    public partial class DataViewer : UserControl
    {
        private IScriptDebuggerManagedModel mModel;
        private bool mShowAuthenticate;

        public DataViewer()
        {
            InitializeComponent();
        }

        public void SetModel(IScriptDebuggerManagedModel model)
        {
            mModel = model;
            Refresh();
        }

        public void ShowAuthenticate(bool show)
        {
            mShowAuthenticate = show;
            Refresh();
        }

        /// <summary>
        /// The button shows only where authenticating was asked for and a model is joined; its
        /// icon tells whether the script is already authenticated.
        /// </summary>
        public void Refresh()
        {
            if (!mShowAuthenticate || mModel == null)
            {
                authenticateButton.Visibility = Visibility.Collapsed;
                return;
            }
            authenticateButton.Visibility = Visibility.Visible;
            authenticateButton.IsEnabled = mModel.UpdateCommandEnablement(DebuggerCommand.kAuthenticate);
            authenticateButton.ToolTip = mModel.TooltipForCommand(DebuggerCommand.kAuthenticate);
            string icon = mModel.GetScriptAuthenticated() ? "/WindowsUI;component/Scripting/Icons/ScriptUnlockedWin.png" : "/WindowsUI;component/Scripting/Icons/ScriptLockedWin.png";
            authenticateImage.Source = new BitmapImage(new Uri(icon, UriKind.Relative));
        }

        private void authenticateButton_Click(object sender, RoutedEventArgs e)
        {
            mModel.HandleCommand(DebuggerCommand.kAuthenticate);
            Refresh();
            mModel.UpdateDataViewer();
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible && mModel != null)
            {
                Refresh();
                mModel.UpdateDataViewer();
            }
        }
    }
}
