/*
 * Hosts a browser control that fills the form and, on initialization, navigates it to a device
 * overview page using the selected console object's Name and Domain. The constructor creates the
 * browser through InitializeComponent, so it exists before Initialize uses it. An SmsException
 * while reading either property is logged and navigation is skipped.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Microsoft.ConfigurationManagement.AdminConsole.DialogFoundation;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlResultObject;

namespace Galmevik
{
    partial class SCCMDeviceDialog : SafeDialog
    {
        // The dialog control for this Dialog
        private BrowserWrapper browser;

        public override void Initialize()
        {
            base.Initialize();

            List<Tuple<String, String>> additional = new List<Tuple<string, string>>();
            // With no selected object, no navigation happens.
            if (this.SelectedObject != null)
            {
                try
                {
                    String HostName = this.SelectedObject["Name"].StringValue;
                    additional.Add(new Tuple<String, String>("hostname", HostName));

                    String HostDomain = this.SelectedObject["Domain"].StringValue;
                    additional.Add(new Tuple<String, String>("domain", HostDomain));

                    // This runs only after both reads succeed, so a failure reading Domain skips
                    // navigation even though hostname was already added.
                    this.browser.Navigate("sccmDeviceOverview", additional);
                }
                catch (Microsoft.ConfigurationManagement.ManagementProvider.SmsException e)
                {
                    logging.logMessage("Unable to read selected property: " + e.Message);
                }    
            }
        }

        public SCCMDeviceDialog()
        {
            InitializeComponent();
        }
    }
}
