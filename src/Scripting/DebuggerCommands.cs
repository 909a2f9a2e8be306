using System.Windows.Input;

namespace WindowsUI.Scripting
{
    /// <summary>
    /// The debugger toolbar's commands. DebugWorkspace.xaml binds each one to the handlers that
    /// carry it out, and those hand it to the model as the matching DebuggerCommand.
    /// </summary>
    public static class DebuggerCommands
    {
        public static readonly RoutedCommand EditScript = new RoutedCommand("EditScript", typeof(DebuggerCommands));
        public static readonly RoutedCommand ToggleBreakpoint = new RoutedCommand("ToggleBreakpoint", typeof(DebuggerCommands), new InputGestureCollection { new KeyGesture(Key.B, ModifierKeys.Control) });
        public static readonly RoutedCommand Continue = new RoutedCommand("Continue", typeof(DebuggerCommands));
        public static readonly RoutedCommand Halt = new RoutedCommand("Halt", typeof(DebuggerCommands));
        public static readonly RoutedCommand StepOver = new RoutedCommand("StepOver", typeof(DebuggerCommands));
        public static readonly RoutedCommand StepIn = new RoutedCommand("StepIn", typeof(DebuggerCommands));
        public static readonly RoutedCommand StepOut = new RoutedCommand("StepOut", typeof(DebuggerCommands));
        public static readonly RoutedCommand SetStep = new RoutedCommand("SetStep", typeof(DebuggerCommands));
        public static readonly RoutedCommand Authenticate = new RoutedCommand("Authenticate", typeof(DebuggerCommands));
    }
}
