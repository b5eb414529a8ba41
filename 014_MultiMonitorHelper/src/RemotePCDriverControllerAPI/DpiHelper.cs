/*
 * Reads and changes each display's scaling percentage through the display-configuration API, and
 * can take a snapshot of those percentages to restore later. GetPathsAndModes lists the active
 * paths, and each path's adapter and source id go to GetDpiScalingInfo. That method turns the
 * relative scale steps the system reports into percentages through the _dpiVals table, and
 * SetDpiScaling turns a percentage back into a step. PreserveCurrentSettings must run before
 * RestoreToOriginalSettings, and the two match stored entries to active paths by position only.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RemotePCDriverControllerAPI
{
    using Microsoft.Win32;
    using System.Net.NetworkInformation;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using PInvoke.WindowsResolution;

    public class DpiHelper
    {
        #region Constants

        /// <summary>
        /// Win32 system error codes; the native results here are compared against ErrorSuccess.
        /// </summary>
        public const uint ErrorSuccess = 0;
        public const uint ErrorFileNotFound = 2;
        public const uint ErrorPathNotFound = 3;
        public const uint ErrorAccessDenied = 5;
        public const uint ErrorInvalidHandle = 6;
        public const uint ErrorOutofmemory = 14;
        public const uint ErrorSharingViolation = 32;
        public const uint ErrorHandleEof = 38;
        public const uint ErrorNotSupported = 50;
        public const uint ErrorDupName = 52;
        public const uint ErrorBadNetpath = 53;
        public const uint ErrorInvalidParameter = 87;
        public const uint ErrorBufferOverflow = 111;
        public const uint ErrorInvalidName = 123;
        public const uint ErrorBadPathname = 161;
        public const uint ErrorAlreadyExists = 183;
        public const uint ErrorMoreData = 234;
        public const uint ErrorNoMoreItems = 259;
        public const uint ErrorOperationAborted = 995;
        public const uint ErrorIoPending = 997;
        public const uint ErrorIoDevice = 1117;
        public const uint ErrorNotFound = 1168;
        public const uint ErrorNoSystemResources = 1450;
        public const uint ErrorInvalidUserBuffer = 1784;
        public const uint ErrorCantResolveFilename = 1921;
        public const uint ErrorInvalidOperation = 4317;
        public const uint ErrorInvalidState = 5023;
        public const uint ErrorLogSectorParityInvalid = 6601;
        public const uint ErrorLogBlockIncomplete = 6603;
        public const uint ErrorLogInvalidRange = 6604;
        public const uint ErrorLogReadContextInvalid = 6606;
        public const uint ErrorLogBlockVersion = 6608;
        public const uint ErrorLogBlockInvalid = 6609;
        public const uint ErrorLogNoRestart = 6611;
        public const uint ErrorLogMetadataCorrupt = 6612;
        public const uint ErrorLogReservationInvalid = 6615;
        public const uint ErrorLogCantDelete = 6616;
        public const uint ErrorLogStartOfLog = 6618;
        public const uint ErrorLogPolicyNotInstalled = 6620;
        public const uint ErrorLogPolicyInvalid = 6621;
        public const uint ErrorLogPolicyConflict = 6622;
        public const uint ErrorLogTailInvalid = 6627;
        public const uint ErrorLogFull = 6628;
        public const uint ErrorLogNotEnoughContainers = 6635;
        public const uint ErrorLogFullHandlerInProgress = 6638;
        #endregion
        /// <summary>
        /// Holds one entry per active path, in query order. It is null until
        /// PreserveCurrentSettings fills it.
        /// </summary>
        private List<DPIScalingInfo> _displayData;
        /// <summary>
        /// Appends the paths and modes for the given query flags to the caller's lists and returns
        /// false if a native call fails or throws. Nothing is appended unless both native calls
        /// succeed.
        /// </summary>
        public bool GetPathsAndModes(List<DISPLAYCONFIG_PATH_INFO> pathsV, List<DISPLAYCONFIG_MODE_INFO> modesV,
            UInt32 flags)
        {
            try
            {
                UInt32 numPath = 0;
                UInt32 numMode = 0;

                // The first call only reports element counts, so that the arrays below can be
                // sized.
                var result = NativeMethods.GetDisplayConfigBufferSizes(flags, ref numPath, ref numMode);
                if (result != ErrorSuccess)
                {
                    return false;
                }

                var pathInfoArray = new DISPLAYCONFIG_PATH_INFO[numPath];
                var modeInfoArray = new DISPLAYCONFIG_MODE_INFO[numMode];

                // The counts come back as the number of elements actually written, which can be
                // fewer than were allocated, so the copy loops use these updated counts.
                result = NativeMethods.QueryDisplayConfig(flags, ref numPath, pathInfoArray, ref numMode, modeInfoArray,
                    IntPtr.Zero);
                if (result != ErrorSuccess)
                {
                    return false;
                }

                for(var i = 0; i < numPath; i++)
                    pathsV.Add(pathInfoArray[i]);

                for (var i = 0; i < numMode; i++)
                    modesV.Add(modeInfoArray[i]);
            }
            catch(Exception)
            {
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// The system gives the scale as steps relative to the recommended value, and the minimum
        /// step is negative. If the query fails or the table is too short, a default DPIScalingInfo
        /// with bInitDone false is returned.
        /// </summary>
        public DPIScalingInfo GetDpiScalingInfo(LUID adapterId, uint sourceId)
        {
            DPIScalingInfo info = new DPIScalingInfo();
            DISPLAYCONFIG_SOURCE_DPI_SCALE_GET displayScale =
                new DISPLAYCONFIG_SOURCE_DPI_SCALE_GET
                {
                    header = new DISPLAYCONFIG_DEVICE_INFO_HEADER
                    {
                        type = DISPLAYCONFIG_DEVICE_INFO_TYPE.DISPLAYCONFIG_DEVICE_INFO_GET_DPI_SCALE,
                        size = (uint)Marshal.SizeOf(typeof(DISPLAYCONFIG_SOURCE_DPI_SCALE_GET)),
                        adapterId = adapterId,
                        id = sourceId
                    }
                };

            if (NativeMethods.DisplayConfigGetDeviceInfo(ref displayScale) == DpiHelper.ErrorSuccess)
            {

                // Clamps the current step into [min, max] so that its index stays inside the range
                // the length check covers.
                if (displayScale.curScaleRel < displayScale.minScaleRel)
                {
                    displayScale.curScaleRel = displayScale.minScaleRel;
                }
                else if (displayScale.curScaleRel > displayScale.maxScaleRel)
                {
                    displayScale.curScaleRel = displayScale.maxScaleRel;
                }

                // Index minAbs holds relative step zero, the recommended value. Example: with min
                // -2, cur 1 and max 3, minAbs is 2, so recommended is _dpiVals[2] = 150, current
                // is _dpiVals[3] = 175 and maximum is _dpiVals[5] = 225, and the check needs 2 + 3
                // + 1 = 6 entries.
                int minAbs = Math.Abs((Int32)displayScale.minScaleRel);
                if (_dpiVals.Length >= (minAbs + displayScale.maxScaleRel + 1))
                {
                    info = new DPIScalingInfo
                    {
                        current = (UInt32)_dpiVals[minAbs + displayScale.curScaleRel],
                        recommended = (UInt32)_dpiVals[minAbs + 0],
                        maximum = (UInt32)_dpiVals[minAbs + displayScale.maxScaleRel],
                        bInitDone = true
                    };
                }
                else
                {
                    return info;
                }
            }
            else
            {
                return info;
            }

            return info;
        }

        /// <summary>
        /// Returns true at once if the target already equals the current percentage. Otherwise it
        /// clamps the target to the range GetDpiScalingInfo reported, converts it to a relative
        /// step and writes it. If the scale query failed, maximum is 0, so any positive target is
        /// clamped to 0, matches no table entry, and the method returns false.
        /// </summary>
        public bool SetDpiScaling(LUID adapterId, UInt32 sourceId, UInt32 dpiPercentToSet)
        {
            try
            {
                DPIScalingInfo dpiScalingInfo = GetDpiScalingInfo(adapterId, sourceId);
                if (dpiPercentToSet == dpiScalingInfo.current)
                {
                    return true;
                }

                if (dpiPercentToSet < dpiScalingInfo.mininum)
                {
                    dpiPercentToSet = dpiScalingInfo.mininum;
                }
                else if (dpiPercentToSet > dpiScalingInfo.maximum)
                {
                    dpiPercentToSet = dpiScalingInfo.maximum;
                }

                int index = -1;
                int idx = -1;
                int i = 0;

                // Finds both the target and the recommended value by exact match, so a percentage
                // that is not in the table, such as 110, makes the method return false.
                foreach (int val in this._dpiVals)
                {
                    if (val == dpiPercentToSet)
                    {
                        index = i;
                    }
                    if (val == dpiScalingInfo.recommended)
                    {
                        idx = i;
                    }

                    i++;
                }
                if (index == -1 || idx == -1)
                {
                    return false;
                }

                // Example: target 200 is at index 4 and recommended 150 at index 2, which gives
                // +2. A target below the recommended value gives a negative step, and the unsigned
                // cast keeps its two's-complement bits.
                int dpiRelValue = index - idx;

                DISPLAYCONFIG_SOURCE_DPI_SCALE_SET displayScale = new DISPLAYCONFIG_SOURCE_DPI_SCALE_SET();

                displayScale.header.adapterId = adapterId;
                displayScale.header.id = sourceId;
                displayScale.header.size = (UInt32)Marshal.SizeOf(typeof(DISPLAYCONFIG_SOURCE_DPI_SCALE_SET));
                displayScale.header.type =
                    DISPLAYCONFIG_DEVICE_INFO_TYPE.DISPLAYCONFIG_DEVICE_INFO_SET_DPI_SCALE;
                displayScale.scaleRel = (uint)dpiRelValue;

                // The header's size field describes the whole set packet, including scaleRel.
                var res = NativeMethods.DisplayConfigSetDeviceInfo(ref displayScale.header);
                if (res == ErrorSuccess)
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Replaces any earlier snapshot with the current scale of each active path. The result of
        /// GetPathsAndModes is not checked, so a failed path query leaves an empty snapshot and
        /// still returns true.
        /// </summary>
        public bool PreserveCurrentSettings()
        {
            try
            {
                _displayData = new List<DPIScalingInfo>();

                List<DISPLAYCONFIG_PATH_INFO> pathsV = new List<DISPLAYCONFIG_PATH_INFO>();
                List<DISPLAYCONFIG_MODE_INFO> modesV = new List<DISPLAYCONFIG_MODE_INFO>();

                UInt32 flags = (UInt32)QueryDisplayFlags.QDC_ONLY_ACTIVE_PATHS;

                GetPathsAndModes(pathsV, modesV, flags);

                foreach (DISPLAYCONFIG_PATH_INFO path in pathsV)
                {
                    LUID adapterId = path.targetInfo.adapterId;
                    UInt32 sourceId = (UInt32)path.sourceInfo.id;_displayData.Add(GetDpiScalingInfo(adapterId, sourceId));
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Pairs each active path with the snapshot entry at the same position and rewrites the
        /// scale only where it differs. If no snapshot exists and at least one path is active,
        /// reading _displayData.Count throws and the method returns false.
        /// </summary>
        public bool RestoreToOriginalSettings()
        {
            try
            {
                List<DISPLAYCONFIG_PATH_INFO> pathsV1 = new List<DISPLAYCONFIG_PATH_INFO>();
                List<DISPLAYCONFIG_MODE_INFO> modesV1 = new List<DISPLAYCONFIG_MODE_INFO>();

                UInt32 flags = (UInt32)QueryDisplayFlags.QDC_ONLY_ACTIVE_PATHS;
                GetPathsAndModes(pathsV1, modesV1, flags);

                int i = 0;
                foreach (DISPLAYCONFIG_PATH_INFO pinfo in pathsV1)
                {
                    LUID adapterId = pinfo.targetInfo.adapterId;
                    uint sourceId = pinfo.sourceInfo.id;

                    // Paths past the end of the snapshot are left unchanged.
                    if (i < _displayData.Count)
                    {
                        DPIScalingInfo dpiInfo = this._displayData[i];
                        DPIScalingInfo dpiScalingInfo = GetDpiScalingInfo(adapterId, sourceId);

                        if (dpiInfo.current != dpiScalingInfo.current)
                        {
                            // The result is ignored, so a write that fails still ends with true.
                            SetDpiScaling(adapterId, sourceId, dpiInfo.current);
                        }
                    }

                    i++;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Scale percentages in step order. Both GetDpiScalingInfo and SetDpiScaling index into
        /// this table, so the order of the entries defines what each relative step means.
        /// </summary>
        private int[] _dpiVals = new int[] { 100, 125, 150, 175, 200, 225, 250, 300, 350, 400, 450, 500 };
    }
}
