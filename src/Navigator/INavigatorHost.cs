using System.Windows.Input;
using System.Windows.Interop;

namespace Autodesk.Pelvotor.Navigator
{
    /// <summary>
    /// The host's control that embeds the server's window; the host hands it in through the attach
    /// callback.
    /// </summary>
    interface INavigatorHost
    {
        bool OnNoMoreTabStops(TraversalRequest tr);
        bool TranslateAccelerators(ref MSG msg);
    }
}
