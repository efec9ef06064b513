using System;
using System.Runtime.InteropServices;

namespace SelneRo.SupCom.VersionChooserGUI.UACCall
{
    [GuidAttribute("170E62E7-5A53-4368-814D-019CB43B9C0D")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IVCUACCallback
    {
        void UpdateStateChanged(String state);
    }
}
