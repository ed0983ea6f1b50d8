/*
 * Shows the program's message boxes and tells whether this PC looks like a virtual machine.
 * IsVirtualMachine queries four WMI classes in turn and wraps each returned object in a
 * BaseWin32Entity subclass. It flattens that object's non-null string properties into lowercase
 * text and searches the text for fixed markers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Windows;

namespace WinPlayWPF
{
    internal static class CUtility
    {
        /// <summary>
        /// The owner may be null, as before any window exists.
        /// </summary>
        internal static void ShowOKMessageBox(string text, Window owner)
        {
            // A null owner takes the overload without an owner, so the box is not tied to any
            // window.
            if (null == owner)
            {
                MessageBox.Show(text, App.APPNAME, MessageBoxButton.OK);
            }
            else
            {
                MessageBox.Show(owner, text, App.APPNAME, MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// True when the computer, its board, a disk or a device names a virtual machine.
        /// </summary>
        internal static bool IsVirtualMachine()
        {
            // The markers are lowercase because the text searched is lowered first. A marker
            // anywhere in any property counts: a disk model "VBOX HARDDISK" becomes "vbox
            // harddisk" and matches "vbox".
            string[] markers = { "vmware", "virtualbox", "vbox", "qemu", "virtual machine" };
            var wrappers = new Dictionary<string, Func<ManagementBaseObject, BaseWin32Entity>>
            {
                { "Win32_ComputerSystem", obj => new ComputerSystem(obj) },
                { "Win32_BaseBoard", obj => new MotherboardDevice(obj) },
                { "Win32_DiskDrive", obj => new DiskDrive(obj) },
                { "Win32_PnPEntity", obj => new PnPEntity(obj) }
            };
            foreach (var wrapper in wrappers)
            {
                // Each searcher is disposed before the next class is queried. The first match
                // returns at once, so later classes are not queried.
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM " + wrapper.Key))
                {
                    foreach (ManagementBaseObject obj in searcher.Get())
                    {
                        string text = wrapper.Value(obj).PrintProperties().ToLower();
                        if (markers.Any(text.Contains))
                        {
                            return true;
                        }
                    }
                }
            }
            // False only when no object of the four classes held a marker. A failing WMI query
            // throws instead of giving false.
            return false;
        }
    }
}
