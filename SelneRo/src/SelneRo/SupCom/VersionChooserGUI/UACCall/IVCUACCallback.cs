/*
 * Declares a dual COM interface with one method taking a state string; VCUACTasks stores an
 * instance given to SetCallback.
 */
using System;
using System.Runtime.InteropServices;
using SelneRo.SupCom.VersionChooserGUI.UAC;

namespace SelneRo.SupCom.VersionChooserGUI.UACCall
{
    [GuidAttribute(Guids.ICallbackInterface)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IVCUACCallback
    {
        void UpdateStateChanged(String state);
    }
}
