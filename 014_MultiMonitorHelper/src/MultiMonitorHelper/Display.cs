/*
 * Represents one monitor and writes its position, resolution and primary status through the Win32
 * display settings API. SetResolution and SetPrimary each read the display's current mode, adjust
 * it and submit it with CDS_NORESET, which records the change without applying it, so the desktop
 * only changes once SetAllResolution runs. Callers therefore stage each display first and finish
 * with a single SetAllResolution call; each staging method returns true only when Windows reports
 * success.
 */
using BlackScreenManager;
using PInvoke.WindowsResolution;
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace MultiMonitorHelper
{
    class Display
    {
        public string Name { get; internal set; }
        public Size Resolution { get; internal set; }
        public Point Origin { get; internal set; }
        public DisplayRotation Rotation { get; internal set; }
        public int RefreshRate { get; internal set; }
        /// <summary>
        /// The primary monitor sits at the desktop origin, so (0,0) is the test; a display moved
        /// elsewhere stops counting as primary.
        /// </summary>
        public bool IsPrimary { get { return Origin.X == 0 && Origin.Y == 0; } }
        public bool IsActive { get; internal set; }

        public bool SetRotation(DisplayRotation rotation)
        {
            return false;
        }

        public virtual bool SetResolution(ScreenInfo screen)
        {
            // The requested size is snapped to the nearest table entry of the same orientation, so
            // a 1900x1000 bound, for example, is written as 1920x1080.
            var closeResolution = SreenResolutionHelper.GetClosestScreenResolution(screen.Bound.Size);

            int width = closeResolution.Width;
            int height = closeResolution.Height;

            DevMode dm = new DevMode();
            dm.dmDeviceName = new string(new char[32]);
            dm.dmFormName = new string(new char[32]);
            // dmSize must hold the struct's size before EnumDisplaySettings reads into it.
            dm.dmSize = (short)Marshal.SizeOf(dm);

            // -1 asks for the current mode; a zero return means the read failed, and the method
            // returns false with nothing staged.
            if(NativeMethods.EnumDisplaySettings(Name, -1, ref dm) != 0)
            {
                // Only position and pixel size are marked, so the other fields copied from the
                // current mode are not applied.
                dm.dmFields = (int)(DevMode.DM_POSITION | DevMode.DM_PELSWIDTH | DevMode.DM_PELSHEIGHT);
                dm.dmPositionX = screen.Bound.X;
                dm.dmPositionY = screen.Bound.Y;
                dm.dmPelsWidth = width;
                dm.dmPelsHeight = height;

                // CDS_UPDATEREGISTRY stores the new mode in the registry as well as staging it.
                ChangeDisplaySettingsFlags flag = (ChangeDisplaySettingsFlags.CDS_UPDATEREGISTRY | ChangeDisplaySettingsFlags.CDS_NORESET);

                if (screen.IsPrimary)
                {
                    //we need to change the original screen coodination
                    flag = (ChangeDisplaySettingsFlags.CDS_UPDATEREGISTRY | ChangeDisplaySettingsFlags.CDS_SET_PRIMARY | ChangeDisplaySettingsFlags.CDS_NORESET);
                }

                DISP_CHANGE iRet = NativeMethods.ChangeDisplaySettingsEx(Name, ref dm, IntPtr.Zero, flag, IntPtr.Zero);

                if ((int)iRet == (int)DISP_CHANGE.Successful)
                {
                    return true;
                }
            }

            return false;
        }

        public virtual bool SetPrimary(ScreenInfo screen)
        {
            DevMode dm = new DevMode();
            dm.dmDeviceName = new string(new char[32]);
            dm.dmFormName = new string(new char[32]);
            dm.dmSize = (short)Marshal.SizeOf(dm);

            if (NativeMethods.EnumDisplaySettings(Name, -1, ref dm) != 0)
            {
                // The mode read above is submitted unchanged; only CDS_SET_PRIMARY differs from a
                // plain staging call.
                ChangeDisplaySettingsFlags flag = (ChangeDisplaySettingsFlags.CDS_UPDATEREGISTRY | ChangeDisplaySettingsFlags.CDS_SET_PRIMARY | ChangeDisplaySettingsFlags.CDS_NORESET);

                DISP_CHANGE iRet = NativeMethods.ChangeDisplaySettingsEx(Name, ref dm, IntPtr.Zero, flag, IntPtr.Zero);

                if ((int)iRet == (int)DISP_CHANGE.Successful)
                {
                    return true;
                }
            }
            return false;
        }

        public static void SetAllResolution()
        {
            // A null device with no mode tells Windows to apply the staged settings of all
            // displays together.
            NativeMethods.ChangeDisplaySettingsEx(null, IntPtr.Zero, IntPtr.Zero, ChangeDisplaySettingsFlags.CDS_NONE, IntPtr.Zero);
        }

        public virtual bool SetActive() { return false; }
        public virtual bool SetDeactive() { return false; }
    }
}
