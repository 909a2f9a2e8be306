/*
 * Declares an empty preferences class with only a parameterless constructor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using WindowsUI;
using WindowsUI.Common;

namespace WindowsUI.Scripting
{
    class ScriptingPreferences
    {
        public ScriptingPreferences()
        {
        }
    }
}
