/*
 * Positions a popover beside the rectangle of the element that owns it, using a DPI factor, and
 * forwards its two browse buttons to the launch center model. Losing activation only hides the
 * window, while Escape or a timer tick closes it.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Media;
namespace WindowsUI
{
	/// <summary>
	/// Interaction logic for LaunchCenterPopover.xaml
	/// </summary>
	public partial class LaunchCenterPopoverUI : FMWindow
    {
        private const int IDD_LAUNCHCENTERPOPOVER_DIALOG = 1;
        private LaunchCenterUI mModel;
        private Rect mPopoverOwnerRect;
        public LaunchCenterPopoverUI(LaunchCenterUI model, Rect popoverOwnerRect) : base(IDD_LAUNCHCENTERPOPOVER_DIALOG)
        {
            InitializeComponent();
			mPopoverOwnerRect = popoverOwnerRect;
            mModel = model;
        }
		/// <summary>
		/// Returns 1 when the element has no presentation source yet; otherwise the inverse of the
		/// device X scale, so 150% scaling (M11 = 1.5) gives about 0.667.
		/// </summary>
		private double DPIFactor(UIElement elmt)
		{
            double DPI = 1;
			PresentationSource source = PresentationSource.FromVisual(elmt);
			if (source != null)
			{
				 DPI = (1.0 / source.CompositionTarget.TransformToDevice.M11);
			}
			return DPI;
		}
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
			double DPI = DPIFactor(this);
            // Only the owner's Top and Left are scaled. With Top 300, Height 40, factor 0.5 and
            // ActualHeight 100, Top becomes 150 + 20 - 50 = 120.
            Top = mPopoverOwnerRect.Top * DPI + mPopoverOwnerRect.Height / 2 - this.ActualHeight/2;
            Left = mPopoverOwnerRect.Left * DPI + mPopoverOwnerRect.Width;
        }
        private void ClosePopoverWindow(object sender, EventArgs e)
        {
            // A timer that calls this handler is stopped first, so it does not tick again.
            if (sender is DispatcherTimer)
            {
                ((DispatcherTimer)sender).Stop();
            }
            Close();
        }
        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            Hide();
        }
        private void MainWindow_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            //esc key hides the Quick Launch Popover
            if (System.Windows.Input.Key.Escape == e.Key)
            {
                Close();
            }
        }
		private void Browse_Click(object sender, RoutedEventArgs e)
		{
			this.mModel.BrowseForLocalFiles();
		}
		private void Hosts_Click(object sender, RoutedEventArgs e)
		{
			this.mModel.BrowseForHostedFiles();
		}
    }
}
