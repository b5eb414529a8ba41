/*
 * Defines integer codes for whiteboard shape kinds in ShapeType, numbered 0 to 11, and string
 * codes in WhiteBoardTool for tools, canvas visibility and text alignment.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace RPCWebOpener
{
    static class ShapeType
    {
        public const int Ellipse = 0;
        public const int Rectangle = 1;
        public const int Triangle = 2;
        public const int Arrow = 3;
        public const int SolidArrow = 4;
        public const int Line = 5;
        public const int ArrowHead = 6;
        public const int Pentagon = 7;
        public const int Hexagon = 8;
        public const int Star = 9;
        public const int Rhombus = 10;
        public const int BigO = 11;
    }
    static class WhiteBoardTool
    {
        public const string ArrowCursor = "1";
        public const string Pen = "2";
        public const string Eraser = "3";
        public const string ClearWB = "4";
        public const string CloseWB = "5";
        public const string CaptureWB = "6";
        public const string Add_Text = "7";
        public const string Shape = "8";
        public const string HighLighter = "9";
        public const string EditMode = "10";
        /// <summary>
        /// ShowCanvas shares "1" with ArrowCursor, and HideCanvas shares "0" with all three
        /// alignment constants, so these values are equal strings and only the surrounding context
        /// separates them.
        /// </summary>
        public const string ShowCanvas = "1";
        public const string HideCanvas = "0";
        public const string LeftAllign = "0";
        public const string CenterAllign = "0";
        public const string RightAllign = "0";
    }
}
