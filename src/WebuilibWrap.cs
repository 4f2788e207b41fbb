using Microsoft.Win32;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Timers;

namespace Galmevik
{
    public partial class WebuilibWrap
    {
        //the CLSID of the webulib_plugin
        private const string Webuilib_GUID = "0DD26CFD-66AE-404b-AACD-B634C5DD2F62";
        private CWebControlInterface m_ComObject;

        public Invoker m_Invoker;
        public delegate Object Invoke_t(String method, Object[] args);

        //this timer is used for calling the fWUICBTimer method of the webulib_plugin on a periodical basis
        private Timer m_wtimer;

        ~WebuilibWrap()
        {
        }

        //defines the callback functions and their invoker. The invokers are invokes by the webulib_plugin itself.
        public event Invoke_t Invoke;
        private Object ChainInvokeEvent(String method, Object[] args)
        {
            if (Invoke != null)
                return Invoke(method, args);
            return null;
        }

        //sets the fWUIRegisterCallBack callback on the webulib_plugin
        private void setCallback()
        {
            try
            {
                // Invoking a method is a little odd. You must get the Type
                // which calls InvokeMember in order to call the method!
                Type MyType = m_ComObject.GetType();

                // Create an array of parameters with the desired count.
                Object[] MyParams = new Object[1];
                MyParams[0] = m_Invoker;
                MyType.InvokeMember("fWUIRegisterCallBack", System.Reflection.BindingFlags.InvokeMethod, null, m_ComObject, MyParams);
            }
            catch (Exception e)
            {
                // A failure here is only logged and construction continues, unlike a failure in
                // the URL registration below.
                logging.logMessage("Exception while setting callback " + e.Message);
            }
        }

        //the callback of the timer. It calls the fWUICBTimer method of the webulib_plugin
        private void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Type type = m_ComObject.GetType();
            Object[] myArray = { "Rock!" };
            type.InvokeMember("fWUICBTimer", System.Reflection.BindingFlags.InvokeMethod, null, m_ComObject, myArray);
        }

        //this is the main constructor - it encapsulates the webulib_plugin ( = COM object)
        public WebuilibWrap()
        {
            //initiate timer
            m_wtimer = new Timer(250);
            // Elapsed runs on a thread-pool thread every 250 ms, starting as soon as the timer is
            // enabled at the end of this constructor, once the webulib_plugin is set up.
            m_wtimer.Elapsed += new ElapsedEventHandler(timer_Elapsed);

            //the first things to make are testing the path of the webulib_plugin and the signature of the webulib_plugin file and its certificate
            try
            {
                //get the path of the webulib_plugin saved by the sc2012_plugin
                String givenLibFile = config.getBinPath() + "\\webuilib_plugin.dll";

                //check if the path is identicall with the path saved by webulib_plugin
                checkPath(givenLibFile);

                //check if the signature of teh plugin and of the certificate of the plugin are correct
                checkSignature(givenLibFile);
            }
            catch (Exception e)
            {
                throw e;
            }

            //create the webulib_plugin (COM object), it is stored in m_ComObject
            try
            {
                // Both checks have to run before this line, because this line loads the registered
                // DLL into the process.
                m_ComObject = new CWebControlInterface();
            }
            catch (Exception e)
            {
                String str = "Exception while instantiating ScriptSink, message was " + e.Message;
                logging.logMessage(str);
                throw new Exception(str);
            }

            //create and save the invoker
            m_Invoker = new Invoker();
            // The plugin calls into the Invoker, which forwards the call through this chain to
            // subscribers of Invoke.
            m_Invoker.InvokeEvent += ChainInvokeEvent;

            //sets the fWUIRegisterCallBack callback on the webulib_plugin
            setCallback();

            //tells the webulib_plugin which URL it has to use. It uses this URL for all further request
            try
            {
                Type MyType = m_ComObject.GetType();
                Object[] MyParams = new Object[4];
                MyParams[0] = config.getHostName();
                MyParams[1] = config.getApiBaseUri();
                MyParams[2] = config.getUri("").ToString();
                MyParams[3] = config.getPort();
                MyType.InvokeMember("fWUIRegisterUrl", System.Reflection.BindingFlags.InvokeMethod, null, m_ComObject, MyParams);
            }
            catch (Exception e)
            {
                String str = "Exception while instantiating URL for webuilib_plugin, message was " + e.Message;
                logging.logMessage(str);
                throw new Exception(str);
            }

            //an enabled timer keeps this wrapper alive until stopTimer is called
            m_wtimer.Enabled = true;
        }

        //stops the timer when the page no longer uses the webulib_plugin
        public void stopTimer()
        {
            m_wtimer.Dispose();
        }

        public object invokeMember(String method, Object[] args)
        {
            Type MyType = m_ComObject.GetType();
            // If no subscriber is attached, the call returns null.
            return MyType.InvokeMember(method, System.Reflection.BindingFlags.InvokeMethod, null, m_ComObject, args);
        }

        public void logMessage(String message)
        {
            try
            {
                // Invoking a method is a little odd. You must get the Type which calls InvokeMember in order to call the method!
                Type MyType = m_ComObject.GetType();

                // Create an array of parameters with the desired count.
                Object[] MyParams = new Object[1];
                MyParams[0] = message;
                MyType.InvokeMember("fWUILogMessage", System.Reflection.BindingFlags.InvokeMethod, null, m_ComObject, MyParams);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public object getComObj()
        {
            return m_ComObject;
        }

        public class Invoker : CustomIDispatch
        {
            //when the webulib_plugin wants to call a callback function it first calls the invokation function (below). This is the connection between the (C#)plugin and the webulib_plugin
            public event Invoke_t InvokeEvent;
            /// <summary>
            /// If nothing is subscribed, callbacks from the plugin return null instead of failing.
            /// </summary>
            private Object UpstreamInvoke(String method, Object[] args)
            {
                if (InvokeEvent != null)
                    return InvokeEvent(method, args);
                return null;
            }

            /// <summary>
            /// These overloads let the plugin call back with no argument, one argument or an
            /// argument array, and each case is turned into one array.
            /// </summary>
            public Object invoke(String method)
            {
                return UpstreamInvoke(method, new Object[] { });
            }

            public Object invoke(String method, Object arg)
            {
                return UpstreamInvoke(method, new Object[] { arg });
            }

            public Object invoke(String method, Object[] args)
            {
                return UpstreamInvoke(method, args);
            }
        }

        //checks that the webulib_plugin registered in the registry is the file at the expected path
        private void checkPath(String savedLibFile)
        {
            string subKey;
            string webuilibPath;
            RegistryKey key;
            RegistryKey baseKey;

            try
            {
                //the registry of the dll file webulib_plugin contains its path
                subKey = "CLSID\\{" + Webuilib_GUID + "}\\InprocServer32";

                //get the key
                baseKey = config.getWebuiliBaseKey();
                // The default value of InprocServer32 is the DLL that COM loads for this CLSID.
                // Matching it to the checked file means the DLL that is instantiated below is the
                // one whose signature was verified.
                key = baseKey.OpenSubKey(subKey);
                if (key != null)
                {
                    //get the path of the webulib_pluign saved in the registry
                    webuilibPath = (string)key.GetValue(null);
                    key.Close();
                    //check if this path is identical of the path the plugin saves the webulib_plugin
                    if ((webuilibPath != null) && File.Exists(webuilibPath) && (String.Compare(webuilibPath, savedLibFile, StringComparison.OrdinalIgnoreCase) == 0))
                    {
                        //the paths are identical
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to check the path of webulib_plugin.dll, message was " + ex.Message);
            }
            // This is reached when the key or value is missing, the file does not exist or the
            // paths differ.
            String str = "Unable to check the path of webulib_plugin.dll";
            logging.logMessage(str);
            throw new Exception(str);
        }

        //So far we just know that the path is ok, but we don't checked the webulib_plugin itself. This is done here
        private void checkSignature(String file)
        {
            try
            {
                // CreateFromSignedFile only extracts the signer certificate and does not verify
                // the file, so the Authenticode check below is also needed.
                X509Certificate x509 = X509Certificate.CreateFromSignedFile(file);
                X509Certificate2 x509v2 = new X509Certificate2(x509);
                // The thumbprint is the SHA-1 hash of the signer certificate in hex. Comparing it
                // pins one exact certificate.
                if (String.Compare("8f793b228c9b9986cfa37333f3fad721c8f892a0", x509v2.Thumbprint, StringComparison.OrdinalIgnoreCase) == 0
                    && isSignatureValid(file))
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to check the signature of webulib_plugin.dll, message was " + ex.Message);
            }

            throw new Exception("Unable to check the signature of webulib_plugin.dll");
        }

        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        private static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, IntPtr pWVTData);

        //verifies the Authenticode signature of the file (WINTRUST_ACTION_GENERIC_VERIFY_V2)
        private static bool isSignatureValid(String file)
        {
            // Zeroing both blocks first leaves every field that is not written below at 0, so
            // revocation checks are off, no state is kept, and no state handle has to be closed
            // afterwards.
            Guid action = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");
            int p = IntPtr.Size;
            // WINTRUST_FILE_INFO is cbStruct plus three pointers. With pointer padding that is 16
            // bytes on 32-bit and 32 bytes on 64-bit.
            int infoSize = 4 * p;
            // WINTRUST_DATA up to dwUIContext is 48 bytes with 4-byte pointers and 80 bytes with
            // 8-byte pointers, where padding after cbStruct moves later fields. cbStruct carries
            // this size so wintrust knows which layout it was given.
            int dataSize = (p == 8) ? 80 : 48;
            IntPtr path = Marshal.StringToHGlobalUni(file);
            IntPtr fileInfo = Marshal.AllocHGlobal(infoSize);
            IntPtr data = Marshal.AllocHGlobal(dataSize);
            try
            {
                for (int i = 0; i < infoSize; i++) Marshal.WriteByte(fileInfo, i, 0);
                for (int i = 0; i < dataSize; i++) Marshal.WriteByte(data, i, 0);
                Marshal.WriteInt32(fileInfo, 0, infoSize);
                Marshal.WriteIntPtr(fileInfo, p, path);
                Marshal.WriteInt32(data, 0, dataSize);
                // dwUIChoice sits at 3*p (12 or 24), and dwUnionChoice sits after
                // fdwRevocationChecks at 3*p+8 (20 or 32).
                Marshal.WriteInt32(data, 3 * p, 2);     //WTD_UI_NONE
                Marshal.WriteInt32(data, 3 * p + 8, 1); //WTD_CHOICE_FILE
                // The union pointer follows dwUnionChoice, at 24 on 32-bit and 40 on 64-bit after
                // alignment.
                Marshal.WriteIntPtr(data, (p == 8) ? 40 : 24, fileInfo);
                // A window handle of -1 means no interactive user, and only a return of 0 means
                // the signature verified.
                return WinVerifyTrust(new IntPtr(-1), action, data) == 0;
            }
            finally
            {
                Marshal.FreeHGlobal(data);
                Marshal.FreeHGlobal(fileInfo);
                Marshal.FreeHGlobal(path);
            }
        }
    }
}
