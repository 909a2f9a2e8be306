/*
 * Code-behind for the control where a button's action and script are chosen, plus two converters
 * that pick which script panel is visible. The click handlers ask the ButtonController to change
 * the button while the HUD window is held open. They then force named bindings to re-read their
 * sources, because the change is made on the model outside the binding system. The DataContext is
 * taken to be an IManagedButtonModel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace WindowsUI.ButtonBar
{
    public partial class ButtonBarSetupAction : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Registered under the name HUDContext, matching the CLR wrapper below, so bindings use
        /// that name rather than the field's.
        /// </summary>
        public static readonly DependencyProperty HUDControllerProperty =
            DependencyProperty.Register("HUDContext", typeof(IManagedHUDContext), typeof(ButtonBarSetupAction));

        public static readonly DependencyProperty ButtonControllerProperty =
            DependencyProperty.Register("ButtonController", typeof(IManagedButtonController), typeof(ButtonBarSetupAction));

        public ButtonBarSetupAction()
        {
            InitializeComponent();
        }

        private void ActionsComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // A null DataContext skips the refresh; a non-null DataContext of another type makes
            // the cast throw InvalidCastException.
            if ((IManagedButtonModel)DataContext != null)
            {
                // UpdateTarget re-reads each source value into its element, so the combo box, the
                // tooltip and the script file text show the model's state after the selection has
                // changed it.
                ActionsComboBox.GetBindingExpression(Selector.SelectedValueProperty).UpdateTarget();
                SpecifyAction.GetBindingExpression(ToolTipProperty).UpdateTarget();
                ScriptFile.GetBindingExpression(System.Windows.Controls.TextBlock.TextProperty).UpdateTarget();
            }
        }

        public IManagedHUDContext HUDContext
        {
            get
            {
                return (IManagedHUDContext)GetValue(HUDControllerProperty);
            }
            set
            {
                SetValue(HUDControllerProperty, value);
            }
        }

        public IManagedButtonController ButtonController
        {
            get
            {
                return (IManagedButtonController)GetValue(ButtonControllerProperty);
            }
            set
            {
                SetValue(ButtonControllerProperty, value);
            }
        }

        private void SpecifyAction_Click(object sender, RoutedEventArgs e)
        {
            // HUDContext is not null-checked here, so it must be set before this button is used;
            // the Prevent and Allow calls hold the window open only while the controller call
            // runs.
            HUDContext.PreventCloseWindow();
            if (ButtonController != null)
            {
                ButtonController.UpdateButtonAction();
            }

            SpecifyActionSingleStep.GetBindingExpression(ToolTipProperty).UpdateTarget();
            HUDContext.AllowCloseWindow();
        }

        private void SpecifyScript_Click(object sender, RoutedEventArgs e)
        {
            HUDContext.PreventCloseWindow();
            if (ButtonController != null)
            {
                ButtonController.UpdatePerformScript();
            }

            // A new script changes both the action tooltip and the shown script file name, so both
            // bindings are refreshed.
            SpecifyAction.GetBindingExpression(ToolTipProperty).UpdateTarget();
            ScriptFile.GetBindingExpression(System.Windows.Controls.TextBlock.TextProperty).UpdateTarget();
            HUDContext.AllowCloseWindow();
        }

        private void ScriptParameter_Click(object sender, RoutedEventArgs e)
        {
            IManagedButtonModel buttonModel = (IManagedButtonModel)DataContext;
            if(buttonModel != null)
            {
                // A null ScriptParameter is passed as an empty string, since the model takes the
                // text by ref.
                string parameter = "";
                if (buttonModel.ScriptParameter != null)
                {
                    parameter = buttonModel.ScriptParameter;
                }
                buttonModel.SpecifyScriptParameter(ref parameter);
            }
            // The controller is told to update even when no model is set.
            if(ButtonController != null)
            {
                ButtonController.UpdateScriptParameter();
            }
        }
    }

    /// <summary>
    /// Expects two bools. The panel is shown only when the first is true and the second false, for
    /// example (true, false) shows it. Any other count of values, or a value that is no bool, collapses it.
    /// </summary>
    public class GeneralScriptPanelVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value is UnsetValue, not a bool, while the ancestor DataContext binding is unresolved.
            if (value.Length == 2 && value[0] is bool && value[1] is bool)
            {
                return (bool)value[0] && !(bool)value[1] ? Visibility.Visible : Visibility.Collapsed;
            }

            return Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The converter works one way only; a two-way binding through it throws
            // NotSupportedException on write-back.
            throw new System.NotSupportedException();
        }
    }

    /// <summary>
    /// Visible only when both bools are true: (true, true) shows the panel, while (true, false) or
    /// (false, true) collapses it, as does any other count of values or a value that is not a bool.
    /// </summary>
    public class PerformScriptPanelVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value.Length == 2 && value[0] is bool && value[1] is bool)
            {
                return (bool)value[0] && (bool)value[1] ? Visibility.Visible : Visibility.Collapsed;
            }

            return Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }


}
