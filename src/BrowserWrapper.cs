using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Galmevik
{
    //the embedded browser that shows the web UI
    class BrowserWrapper
    {
        private WebBrowser browser;
        private WebuilibWrap webuilib;

        public BrowserWrapper()
        {
            browser = new WebBrowser();
            //the page reaches the webuilib_plugin, and its callbacks reach the page's script; without it the browser goes on alone
            try
            {
                webuilib = new WebuilibWrap();
                browser.ObjectForScripting = webuilib.getComObj();
                webuilib.Invoke += invokeScript;
                browser.Disposed += (sender, e) => webuilib.stopTimer();
            }
            catch (Exception e)
            {
                logging.logMessage(e.Message);
            }
        }

        //runs the page's script function of that name on the browser's own thread
        private Object invokeScript(String method, Object[] args)
        {
            return browser.Invoke(new Func<Object>(() => browser.Document.InvokeScript(method, args)));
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
