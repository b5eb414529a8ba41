/*
 * Converts a CCD display-config rotation into the library's DisplayRotation, mapping each of the
 * four rotations to its counterpart.
 */
using CCD.Enum;

namespace MultiMonitorHelper.DisplayModels.Win7
{
    /// <summary>
    /// enum extension
    /// </summary>
    static class EnumExtension
    {
        public static DisplayRotation ToScreenRotation(this DisplayConfigRotation destEnum)
        {
            // Any value other than the four matched ones leaves Default; because each test is an
            // equality check, at most one branch runs.
            var result = DisplayRotation.Default;

            if (destEnum == DisplayConfigRotation.DISPLAYCONFIG_ROTATION_IDENTITY)
            {
                // Default is 0, so OR-ing it changes nothing; identity simply keeps the starting
                // value.
                result |= DisplayRotation.Default;
            }

            if (destEnum == DisplayConfigRotation.DISPLAYCONFIG_ROTATION_ROTATE180)
            {
                result |= DisplayRotation.Rotated180;
            }

            if (destEnum == DisplayConfigRotation.DISPLAYCONFIG_ROTATION_ROTATE270)
            {
                result |= DisplayRotation.Rotated270;
            }

            if (destEnum == DisplayConfigRotation.DISPLAYCONFIG_ROTATION_ROTATE90)
            {
                result |= DisplayRotation.Rotated90;
            }
            return result;
        }
    }
}
