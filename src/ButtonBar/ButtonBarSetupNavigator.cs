/*
 * Hosts the button bar's segment navigation buttons and forwards each click to the segments
 * controller supplied through a dependency property, so the control keeps no segment state of its
 * own; while no controller is set, every click does nothing.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace WindowsUI.ButtonBar {
    public partial class ButtonBarSetupNavigator : UserControl, IComponentConnector {
        /// <summary>
        /// Backing store for SegmentsController, registered without metadata, so its value is null
        /// until a binding or caller sets it.
        /// </summary>
        public static readonly DependencyProperty SegmentsControllerProperty = DependencyProperty.Register(
          "SegmentsController",
          typeof (IManagedSegmentsController),
          typeof (ButtonBarSetupNavigator));

        public IManagedSegmentsController SegmentsController {
            get { return GetValue(SegmentsControllerProperty) as IManagedSegmentsController; }
            set { SetValue(SegmentsControllerProperty, value); }
        }

        public ButtonBarSetupNavigator() {
            InitializeComponent();
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e) {
            if (SegmentsController != null) {
                SegmentsController.RemoveCurrentSegment();
            }
        }

        private void AddButton_Click(object sender, RoutedEventArgs e) {
            if (SegmentsController != null) {
                SegmentsController.AppendSegment(SegmentType.kButton);
            }
        }

        private void PreviousButton_Click(object sender, RoutedEventArgs e) {
            // A step of -1 moves to the segment before the current one, while the Next handler
            // passes +1.
            if (SegmentsController != null) {
                SegmentsController.GoToSegmentRelativeCurrent(-1);
            }
        }

        private void NextButton_Click(object sender, RoutedEventArgs e) {
            if (SegmentsController != null) {
                SegmentsController.GoToSegmentRelativeCurrent(1);
            }
        }
    }
}
