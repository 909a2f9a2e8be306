/*
 * Adds type-ahead selection and Tab handling to a ComboBox. After DoKeyboardProcessing is called,
 * PreviewTextInput upper-cases each typed character and appends it to m_enteredString, then
 * SelectComboBoxItem selects the first item that starts with that prefix. Characters typed within
 * 2000 ms of the timer's start build one prefix. DropDownClosed clears the shared timer and prefix
 * when a timer is running. KeyDown lets Tab close an open drop-down and move focus onward.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;

namespace WindowsUI
{
    public partial class FMComboBox : ComboBox
    {
        /// <summary>
        /// Timer for the current typing window; null means no window is open, and the next
        /// character starts one.
        /// </summary>
        private Stopwatch m_sw;
        /// <summary>
        /// Upper-cased prefix typed so far, compared against upper-cased item text.
        /// </summary>
        private string m_enteredString;
        /// <summary>
        /// Type-ahead stays off until DoKeyboardProcessing is called; nothing here turns it off
        /// again.
        /// </summary>
        private bool m_doKeyboardProcessing;

        public FMComboBox()
        {
            InitializeComponent();
        }

        public void DoKeyboardProcessing()
        {
            m_doKeyboardProcessing = true;
        }

        private void FMComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            // Tab with the drop-down open closes it and moves focus to the next element; Handled
            // keeps the default Tab handling from also running.
            if (e.Key == Key.Tab && cb.IsDropDownOpen)
            {
                cb.IsDropDownOpen = false;
                TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);
                UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                if (keyboardFocus != null)
                {
                    keyboardFocus.MoveFocus(request);
                }
                e.Handled = true;
            }
        }
 
        /// <summary>
        /// Looks for the first item whose upper-cased, trimmed text starts with m_enteredString,
        /// wrapping past the end. checkSelected true includes the current item, false starts at the
        /// next one. Every item is tried once; with 3 items from index 1 it checks 1, 2, 0.
        /// </summary>
        private bool SelectComboBoxItem(ComboBox cb, bool checkSelected)
        {
            int i;
            int count = 0;
            int startIndex = cb.SelectedIndex;
            if (checkSelected == false)
            {
                startIndex++;
            }
            if (startIndex < 0)
            {
                startIndex = 0;
            }
            // count, not i, bounds the loop, so each item is visited at most once even after i
            // wraps; an empty list returns false at once.
            for (i=startIndex;count<cb.Items.Count;i++)
            {
                if (i >= cb.Items.Count) 
                {
                    i = 0;
                }
 
                object item = cb.Items[i];
                string s = null;
 
                ComboBoxItem cbi = item as ComboBoxItem;
                if (cbi != null)
                {
                    // Disabled items, or any item when the ComboBox itself is disabled, keep s
                    // null and are skipped; so are items that are neither ComboBoxItem nor string.
                    if(cb.IsEnabled && cbi.IsEnabled)
                    {
                        s = cbi.Content.ToString().ToUpper().Trim();
                    }
                }
                else 
                {
                    string str = item as string;
                    if (str != null)
                    {
                        s = str.ToUpper().Trim();
                    }
                }
 
                if (s != null && s.StartsWith(m_enteredString))
                {
                    cb.SelectedItem = item;
                    return true;
                }
                count++;
            }
            return false;
        }

        private void FMComboBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (m_doKeyboardProcessing)
            {
                if (m_sw == null)
                {
                    // we either are just starting or we just finished a timeout
                    m_enteredString += e.Text.ToUpper();
                    m_sw = Stopwatch.StartNew();
                }
                else if (m_sw.ElapsedMilliseconds < 2000)
                {
                    m_enteredString += e.Text.ToUpper();
                }
                else
                {
                    // Past 2000 ms the prefix restarts with this character and the timer is
                    // dropped, so a new window begins with the next character or with the fallback
                    // below.
                    m_enteredString = e.Text.ToUpper();
                    m_sw.Stop();
                    m_sw = null;
                }

                ComboBox cb = sender as ComboBox;
                // If the prefix matches nothing, restart with just the new character and search
                // from the item after the current one. With items APPLE and AVOCADO, typing A
                // selects APPLE; a second A within 2000 ms makes AA, which fails, so A is searched
                // from index 1 and selects AVOCADO.
                if (!SelectComboBoxItem(cb, true))
                {
                    m_enteredString = e.Text.ToUpper();
                    m_sw = Stopwatch.StartNew();
                    SelectComboBoxItem(cb, false);
                }
                // Marking the input handled keeps the ComboBox's own text search from acting on
                // the same key.
                e.Handled = true;
            }
         }

        private void FMComboBox_DropDownClosed(object sender, EventArgs e)
        {
            if (m_sw != null)
            {
                m_sw.Stop();
                m_sw = null;
                m_enteredString = "";
            }
        }

     }
}
