using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Documents;
using WindowsUI.Scripting;
using WindowsUI.Common;
using System.Windows.Interop;

namespace WindowsUI.Scripting
{
    public partial class EditWorkspace : FMWindow
    {
        private enum Panel
        {
            None = 0,
            Left = 1,
            Middle = 2,
            Right = 3
        }

        #region Event Handlers BelowTheLine

        #region Library List Box Event Handlers 

        // Hooks the script tree item handlers into the script tree item style.
        private void ConnectScriptsTreeItemStyle(Style style)
        {
            // Using EventSetters on the shared style attaches these handlers to every generated
            // script tree item, including items created later by virtualization; attaching them
            // per instance would miss those.
            style.Setters.Add(new EventSetter(Control.MouseDoubleClickEvent, new MouseButtonEventHandler(scriptsTreeItem_MouseDoubleClick)));
            // The preview down and up handlers run before the item itself handles the click, so
            // they can record the press before selection changes.
            style.Setters.Add(new EventSetter(UIElement.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(scriptsTreeItem_PreviewMouseLeftButtonDown)));
            style.Setters.Add(new EventSetter(UIElement.PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(scriptsTreeItem_PreviewMouseLeftButtonUp)));
            style.Setters.Add(new EventSetter(UIElement.MouseMoveEvent, new MouseEventHandler(scriptsTreeItem_MouseMove)));
            // Right button presses are previewed as well, so an item can be handled before its
            // context menu opens.
            style.Setters.Add(new EventSetter(UIElement.PreviewMouseRightButtonDownEvent, new MouseButtonEventHandler(scriptsTreeItem_PreviewMouseRightButtonDown)));
            style.Setters.Add(new EventSetter(UIElement.PreviewMouseRightButtonUpEvent, new MouseButtonEventHandler(scriptsTreeItem_PreviewMouseRightButtonUp)));
        }

        // Hooks the context menu handler into the panel of a script item.
        private void ConnectScriptItemPanel(StackPanel panel)
        {
            // The menu is prepared on opening, so it reflects the item under the pointer at that
            // moment rather than when the panel was built.
            panel.ContextMenuOpening += new ContextMenuEventHandler(scriptItemContextMenu_ContextMenuOpening);
        }

        // Hooks the handlers into the check box of a script item.
        private void ConnectScriptItemCheckBox(CheckBox checkBox)
        {
            // Both the double click preview and the click are hooked, so a double click on the
            // check box can be kept apart from a single toggle.
            checkBox.PreviewMouseDoubleClick += new MouseButtonEventHandler(CheckBox_PreviewMouseDoubleClick);
            checkBox.Click += new RoutedEventHandler(CheckBox_Click);
        }

        // Hooks the double click handler into the library tree item style.
        private void ConnectLibraryTreeItemStyle(Style style)
        {
            style.Setters.Add(new EventSetter(Control.MouseDoubleClickEvent, new MouseButtonEventHandler(libraryTreeItem_MouseDoubleClick)));
        }

        // Hooks the context menu handler into the panel of a script step item.
        private void ConnectScriptStepItemPanel(StackPanel panel)
        {
            // Step panels get their own opening handler, separate from the one for script items.
            panel.ContextMenuOpening += new ContextMenuEventHandler(scriptStepItemContextMenu_ContextMenuOpening);
        }

        // Hooks the expander handler into the triangle of a library tree item.
        private void ConnectLibraryTreeTriangle(ContentControl triangle)
        {
            // PreviewMouseDown on the triangle runs before the tree item sees the press, so
            // expanding does not also start a double click or selection on the item.
            triangle.PreviewMouseDown += new MouseButtonEventHandler(libraryTreeTriangle_PreviewMouseDown);
        }

        #endregion

        #endregion
    }
}
