// Stand-in for the Configuration Manager console's assemblies (the host program, which is not
// rebuilt): only the members that Security calls, so that its dialog builds and runs.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Microsoft.ConfigurationManagement.AdminConsole.DialogFoundation
{
    using Microsoft.ConfigurationManagement.ManagementProvider;

    public class SafeDialog : Form
    {
        // The object selected in the console, handed in before Initialize.
        public IResultObject SelectedObject { get; set; }

        public virtual void Initialize()
        {
        }
    }
}

namespace Microsoft.ConfigurationManagement.ManagementProvider
{
    public interface IResultObject
    {
        IResultObject this[String propertyName] { get; }
        String StringValue { get; }
    }

    public class SmsException : Exception
    {
        public SmsException(String message) : base(message)
        {
        }
    }
}

namespace Microsoft.ConfigurationManagement.ManagementProvider.WqlResultObject
{
    // A result object that holds named string values; each property read is a result object too.
    public class WqlResultObject : IResultObject
    {
        private readonly IDictionary<String, String> properties;
        private readonly String value;

        public WqlResultObject(IDictionary<String, String> properties)
        {
            this.properties = properties;
        }

        private WqlResultObject(String value)
        {
            this.value = value;
        }

        public IResultObject this[String propertyName]
        {
            get
            {
                String found;
                if (properties == null || !properties.TryGetValue(propertyName, out found))
                    throw new SmsException("The property " + propertyName + " is not available");
                return new WqlResultObject(found);
            }
        }

        public String StringValue
        {
            get { return value; }
        }
    }
}
