/*
 * Exercises the guard that WebuilibWrap's constructor applies before using webuilib_plugin, and
 * the late-bound entry point through which the plug-in reaches managed code. The guard tests write
 * the plug-in's CLSID key under HKEY_CLASSES_ROOT and place webuilib_plugin.dll beside the plugin
 * assembly, so they need rights to both and share machine state. xUnit makes an instance per test
 * and calls Dispose after it, which removes the key, the file and the work folder. The signature
 * test needs openssl and osslsigncode on the path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Galmevik;
using Microsoft.Win32;
using Xunit;

public class PluginGuardTests : IDisposable
{
    /// <summary>
    /// COM loads the DLL named by the default value of this CLSID's InprocServer32 subkey.
    /// </summary>
    private const String ClsidKey = "CLSID\\{0DD26CFD-66AE-404b-AACD-B634C5DD2F62}";
    private static readonly String registeredFile = config.getBinPath() + "\\webuilib_plugin.dll";
    private static readonly String libFile = Path.Combine(config.getBinPath(), "webuilib_plugin.dll");
    /// <summary>
    /// A fresh random folder under temp for each test, removed recursively in Dispose.
    /// </summary>
    private readonly String work = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

    public void Dispose()
    {
        // throwOnMissingSubKey false and File.Delete's tolerance of a missing file let Dispose run
        // after tests that registered or copied nothing.
        Registry.ClassesRoot.DeleteSubKeyTree(ClsidKey, false);
        File.Delete(libFile);
        Directory.Delete(work, true);
    }

    private static void Register(String file)
    {
        // CreateSubKey opens an existing key, so a second registration overwrites the null-named
        // default value.
        using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(ClsidKey + "\\InprocServer32"))
            key.SetValue(null, file);
    }

    private static void Run(String program, String arguments)
    {
        // UseShellExecute false runs the program directly from the path; a nonzero exit code fails
        // the test.
        using (Process process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false }))
        {
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
        }
    }

    private static String Refusal(out String logged)
    {
        String message = null;
        // Returns the message of the exception the constructor must throw, and through logged what
        // that attempt appended to the log.
        logged = DeviceDialogTests.Logged(() => message = Assert.ThrowsAny<Exception>(() => new WebuilibWrap()).Message);
        return message;
    }

    // A wrapper that the guard refused; the collector finalizes it once nothing keeps it alive.
    private class Refused : WebuilibWrap
    {
        /// <summary>
        /// Static, so it counts across the process; the test expects exactly one finalization.
        /// </summary>
        internal static int finalized;
        ~Refused() { finalized++; }
    }

    [Fact]
    public void RefusesAPluginRegisteredNowhereOrElsewhere()
    {
        String logged;
        Assert.Equal("Unable to check the path of webulib_plugin.dll", Refusal(out logged));
        Assert.Contains("Unable to check the path of webulib_plugin.dll", logged);
        // A thread that ends leaves no reference to the half-built object, so after a full
        // collection and waiting for finalizers its finalizer has run once.
        Thread refusing = new Thread(() => { try { new Refused(); } catch (Exception) { } });
        refusing.Start();
        refusing.Join();
        GC.Collect();
        GC.WaitForPendingFinalizers();
        Assert.Equal(1, Refused.finalized);

        // Registering a file other than webuilib_plugin.dll in the assembly folder still gets the
        // path refusal.
        Register(typeof(WebuilibWrap).Assembly.Location);
        Assert.Equal("Unable to check the path of webulib_plugin.dll", Refusal(out logged));
        Assert.Contains("Unable to check the path of webulib_plugin.dll", logged);
    }

    [Fact]
    public void RefusesTheRegisteredPluginUnsignedOrSignedByAnotherCertificate()
    {
        String logged;
        String unsigned = Path.Combine(work, "unsigned.dll");
        File.Copy(typeof(WebuilibWrap).Assembly.Location, unsigned);
        File.Copy(unsigned, libFile);
        // With the path check passed, the unsigned copy fails the signature check with this prefix
        // followed by the failure's message.
        Register(registeredFile);
        Assert.StartsWith("Unable to check the signature of webulib_plugin.dll, message was ", Refusal(out logged));

        File.Delete(libFile);
        // A one-day self-signed certificate with an unencrypted key; the copy signed with it is
        // refused with no appended message.
        Run("openssl", "req -x509 -newkey rsa:2048 -nodes -days 1 -subj /CN=test -keyout " + work + "/key.pem -out " + work + "/cert.pem");
        Run("osslsigncode", "sign -certs " + work + "/cert.pem -key " + work + "/key.pem -in " + unsigned + " -out " + libFile);
        Assert.Equal("Unable to check the signature of webulib_plugin.dll", Refusal(out logged));
    }
}

public class InvokerTests
{
    [Fact]
    public void LateBoundCallsReachTheSubscriberAsOneArray()
    {
        WebuilibWrap.Invoker invoker = new WebuilibWrap.Invoker();
        IReflect dispatch = invoker;
        Func<Object[], Object> call = args => dispatch.InvokeMember("invoke", BindingFlags.InvokeMethod, null, invoker, args, null, null, null);
        // With no subscriber the call returns null instead of failing.
        Assert.Null(call(new Object[] { "unsubscribed" }));

        List<Object[]> received = new List<Object[]>();
        invoker.InvokeEvent += (method, args) => { received.Add(args); return method; };
        Assert.Equal("none", call(new Object[] { "none" }));
        Assert.Equal("one", call(new Object[] { "one", 1 }));
        Assert.Equal("array", call(new Object[] { "array", new Object[] { 1, 2 } }));
        // The first argument is the method name and the rest reach the subscriber as one array:
        // none gives an empty array, one value a one-element array, and a single array argument
        // passes through unwrapped.
        Assert.Equal(new[] { new Object[0], new Object[] { 1 }, new Object[] { 1, 2 } }, received);
    }
}
