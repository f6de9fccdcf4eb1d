/*
 * Declares the handler signature for a COM control's capture event, receiving a success flag and a
 * template passed as a VARIANT.
 */
namespace ZKFPEngXControl
{
    using System.Runtime.InteropServices;
    using System.Security.Permissions;
    using AxHost = System.Windows.Forms.AxHost;


    [TypeIdentifier("d95cb779-00cb-4b49-97b9-9f0b61cab3c1", "ZKFPEngXControl.IZKFPEngXEvents_OnCaptureEventHandler")]
    public delegate void IZKFPEngXEvents_OnCaptureEventHandler([In] bool ActionResult, [In, MarshalAs(UnmanagedType.Struct)] object ATemplate);
}
