using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Galmevik
{
    //the embedded browser that shows the web UI
    class BrowserWrapper
    {
        private WebBrowser browser;

        public BrowserWrapper()
        {
            browser = new WebBrowser();
        }

        public Control getBrowser()
        {
            return browser;
        }

        //opens a page of the web UI, with each pair of additional as a query parameter
        public void Navigate(String page, List<Tuple<String, String>> additional)
        {
            String query = "";
            foreach (Tuple<String, String> parameter in additional)
                query += (query.Length == 0 ? "?" : "&") + Uri.EscapeDataString(parameter.Item1) + "=" + Uri.EscapeDataString(parameter.Item2);
            browser.Navigate(config.getUri(page) + query);
        }
    }
}
