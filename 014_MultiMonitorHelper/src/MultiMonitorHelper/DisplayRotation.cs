/*
 * Screen orientations; under Flags, Rotated270 (3) equals Rotated90 | Rotated180.
 */
using System;

namespace MultiMonitorHelper
{
    [Flags]
    enum DisplayRotation
    {
        Default = 0,
        Rotated90 = 1,
        Rotated180 = 2,
        Rotated270 = 3
    }
}
