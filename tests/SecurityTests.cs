/*
 * Opens the device dialog with a selection built from a dictionary, or none, and checks what
 * Initialize appends to the plug-in's log and that a WebBrowser is among the dialog's controls.
 * Logged records the log's length before the action and reads only what follows, so earlier runs
 * do not count.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Galmevik;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlResultObject;
using Xunit;

public class DeviceDialogTests
{
    // What the action appends to the plug-in's log.
    internal static String Logged(Action action)
    {
        String log = Path.Combine(Path.GetTempPath(), "sc2012_plugin.log");
        // A missing log counts as length zero, so a log the action creates is read whole.
        long start = File.Exists(log) ? new FileInfo(log).Length : 0;
        action();
        // Empty when no log existed and the action wrote none.
        if (!File.Exists(log)) return "";
        using (FileStream stream = File.OpenRead(log))
        {
            stream.Seek(start, SeekOrigin.Begin);
            return new StreamReader(stream).ReadToEnd();
        }
    }

    private static SCCMDeviceDialog Opened(Dictionary<String, String> device, out String logged)
    {
        SCCMDeviceDialog dialog = new SCCMDeviceDialog();
        // null means no selection; otherwise reading a property the dictionary lacks throws
        // SmsException.
        dialog.SelectedObject = device == null ? null : new WqlResultObject(device);
        logged = Logged(dialog.Initialize);
        return dialog;
    }

    [Fact]
    public void DeviceWithNameAndDomainOpensInTheBrowser()
    {
        String logged;
        SCCMDeviceDialog dialog = Opened(new Dictionary<String, String> { { "Name", "pc01" }, { "Domain", "corp.example" } }, out logged);
        Assert.DoesNotContain("Unable to read selected property", logged);
        Assert.Contains(dialog.Controls.Cast<Control>(), c => c is WebBrowser);
    }

    [Fact]
    public void MissingDomainIsLoggedAndTheDialogStillOpens()
    {
        String logged;
        Opened(new Dictionary<String, String> { { "Name", "pc01" } }, out logged);
        // The missing Domain is logged with the exception's message, and Initialize still returns
        // normally.
        Assert.Contains("Unable to read selected property: The property Domain is not available", logged);
    }

    [Fact]
    public void NoSelectionReadsNothing()
    {
        String logged;
        Opened(null, out logged);
        Assert.DoesNotContain("Unable to read selected property", logged);
    }
}
