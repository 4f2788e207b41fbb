using System.Runtime.InteropServices;

namespace Galmevik
{
    //the COM class of webuilib_plugin; creating it loads the DLL registered for this CLSID
    [ComImport, Guid("0DD26CFD-66AE-404b-AACD-B634C5DD2F62")]
    class CWebControlInterface
    {
    }
}
