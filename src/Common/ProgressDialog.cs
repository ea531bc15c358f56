/*
 * The Windows shell progress dialog (IProgressDialog), a COM object of Windows, declared for
 * DataExportViewModel in the vtable order of the shell interface.
 */
using System;
using System.Runtime.InteropServices;

namespace RendaTro.Excel.DbfMate.Common
{
    /// <summary>
    /// Flags for <see cref="IProgressDialog.StartProgressDialog"/>.
    /// </summary>
    [Flags]
    public enum ProgressDialogOperationFlag : uint
    {
        PDOPERATION_PROGFILL = 0x00000000,
        PDOPERATION_AUTOTIME = 0x00000002,
        PDOPERATION_NOTIME = 0x00000004,
        PDOPERATION_NOCANCEL = 0x00000040
    }

    /// <summary>
    /// Shell progress dialog interface.
    /// </summary>
    [ComImport]
    [Guid("EBBC7C04-315E-11d2-B62F-006097DF5BD4")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IProgressDialog
    {
        void StartProgressDialog(IntPtr hwndParent, [MarshalAs(UnmanagedType.IUnknown)] object punkEnableModless, ProgressDialogOperationFlag dwFlags, IntPtr pvResevered);
        void StopProgressDialog();
        void SetTitle([MarshalAs(UnmanagedType.LPWStr)] string pwzTitle);
        void SetAnimation(IntPtr hInstAnimation, ushort idAnimation);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.Bool)]
        bool HasUserCancelled();
        void SetProgress(uint dwCompleted, uint dwTotal);
        void SetProgress64(ulong ullCompleted, ulong ullTotal);
        void SetLine(uint dwLineNum, [MarshalAs(UnmanagedType.LPWStr)] string pwzString, [MarshalAs(UnmanagedType.Bool)] bool fCompactPath, IntPtr pvResevered);
        void SetCancelMsg([MarshalAs(UnmanagedType.LPWStr)] string pwzCancelMsg, object pvResevered);
        void Timer(uint dwTimerAction, object pvResevered);
    }

    /// <summary>
    /// Shell progress dialog co-class.
    /// </summary>
    [ComImport]
    [Guid("F8383852-FCD3-11d1-A6B9-006097DF5BD4")]
    public class ProgressDialog
    {
    }
}
