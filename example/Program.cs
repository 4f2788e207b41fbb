// The start: does the console's part and no more. Arguments NAME [DOMAIN] are the selected device
// (none given: no selection); the dialog is created by its type name, as the console does.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.ConfigurationManagement.AdminConsole.DialogFoundation;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlResultObject;

static class Program
{
    [STAThread]
    static void Main(String[] args)
    {
        Dictionary<String, String> device = new Dictionary<String, String>();
        if (args.Length > 0) device["Name"] = args[0];
        if (args.Length > 1) device["Domain"] = args[1];

        Type type = Assembly.Load("Security").GetType("Galmevik.SCCMDeviceDialog", true);
        SafeDialog dialog = (SafeDialog)Activator.CreateInstance(type);
        dialog.SelectedObject = args.Length > 0 ? new WqlResultObject(device) : null;
        dialog.Initialize();
        Application.Run(dialog);
    }
}
