using System;
using System.Runtime.InteropServices;

namespace GalviRio
{
  /// <summary>
  /// Detects whether the native processor is ARM, even when this process runs under emulation.
  /// </summary>
  public static class SystemArch
  {
    // Machine type constants for ARM64 detection
    private const ushort IMAGE_FILE_MACHINE_ARM64 = 0xAA64; // ARM64
    /// <summary>
    /// Both 64-bit and 32-bit ARM machine types count as ARM.
    /// </summary>
    private const ushort IMAGE_FILE_MACHINE_ARM = 0x01C0;   // ARM (32-bit ARM)

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern IntPtr GetCurrentProcess();

    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Ansi)]
    private static extern IntPtr GetProcAddress(IntPtr hModule, string procName);

    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
    private static extern IntPtr GetModuleHandle(string lpModuleName);

    private delegate bool IsWow64Process2Delegate(IntPtr hProcess, out ushort processMachine, out ushort nativeMachine);

    
    public static bool IsArmSystem()
    {
      try
      {
        IntPtr kernel32 = GetModuleHandle("kernel32.dll");
        if (kernel32 != IntPtr.Zero)
        {
          // IsWow64Process2 is looked up at run time because older Windows versions lack it; when
          // it is missing the method returns false.
          IntPtr isWow64Process2Ptr = GetProcAddress(kernel32, "IsWow64Process2");
          if (isWow64Process2Ptr != IntPtr.Zero)
          {
            var isWow64Process2 = (IsWow64Process2Delegate)Marshal.GetDelegateForFunctionPointer(isWow64Process2Ptr, typeof(IsWow64Process2Delegate));
            // The native machine value reports the real hardware, unlike the process machine,
            // which reflects emulation.
            if (isWow64Process2(GetCurrentProcess(), out _, out ushort nativeMachine))
            {
              Log.WriteLogFile("IsArmSystem, nativeMachine : " + nativeMachine);

              return nativeMachine == IMAGE_FILE_MACHINE_ARM64 || nativeMachine == IMAGE_FILE_MACHINE_ARM;
            }
          }
        }
      }
      catch (Exception)
      {
      }

      // Reached on any failure or lookup miss, so callers treat unknown as not ARM.
      return false;
    }
  }
}
