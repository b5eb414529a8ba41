/*
 * Snaps an arbitrary screen size to the nearest entry of a fixed table of known resolutions,
 * keeping the input's orientation. GetClosestScreenResolution splits on whether the input is
 * portrait or landscape, then scans the whole table, returning at once on an exact match and
 * otherwise keeping the entry with the smallest straight-line distance in width and height.
 * Display.SetResolution writes the returned size, not the requested one, to the monitor. The table
 * is a public static array shared by every call, so any change to it changes every later result.
 */
using System;
using System.Drawing;

namespace MultiMonitorHelper
{
    /// <summary>
    /// Has only static members and keeps no per-instance state.
    /// </summary>
    class SreenResolutionHelper
    {
        /// <summary>
        /// Returns either the input itself, when it appears in the table, or a table entry; it
        /// never builds a new size. Square input counts as portrait.
        /// </summary>
        public static Size GetClosestScreenResolution(Size inputScreenSize)
        {                    
            // Entry 0 (1080x1920) is only a starting value; the first candidate always replaces it
            // because any finite distance is below Double.MaxValue. An empty table would throw
            // here.
            var standSize = screenSize[0];
            // Distance of the best candidate so far, paired with standSize.
            Double dist = Double.MaxValue;

            // Portrait example: 700x1300 finds 720x1280 at sqrt(20^2+20^2) ≈ 28.3, ahead of
            // 750x1334 at ≈ 60.5 and 768x1280 at ≈ 70.9. A square 1000x1000 input also takes this
            // branch and lands on 768x1024 at ≈ 233.2.
            if (inputScreenSize.Height >= inputScreenSize.Width)
            {
                // Exact matches are checked before the orientation filter, but an exact match
                // always shares the input's orientation, so the order has no effect.
                foreach (var screen in screenSize)
                {
                    // Size equality compares both width and height, so 1080x1920 does not match
                    // 1920x1080; an exact hit ends the scan with no further distances computed.
                    if (screen == inputScreenSize)
                    {
                        return inputScreenSize;
                    }

                    // Only entries at least as tall as they are wide are candidates, so square
                    // entries such as 1440x1440 and 720x720 qualify in both branches.
                    if (screen.Height >= screen.Width)
                    {
                        // Euclidean distance over the width and height differences; each
                        // subtraction is done in int and the result passed to Math.Pow as a
                        // double.
                        var tempDist = Math.Sqrt(Math.Pow(screen.Height - inputScreenSize.Height, 2) + Math.Pow(screen.Width - inputScreenSize.Width, 2));

                        // Strict less-than keeps the earlier entry on a tie, so duplicate entries
                        // never change the outcome and table order decides between equal
                        // distances.
                        if (tempDist < dist)
                        {
                            // dist and standSize are updated together so they always describe the
                            // same entry.
                            dist = tempDist;
                            standSize = screen;
                        }
                    }
                }
            }
            else //width > height
            {
                // Landscape example: 1900x1000 picks 1920x1080 at sqrt(20^2+80^2) ≈ 82.5, just
                // ahead of 1921x1080 at ≈ 82.7 and well ahead of 1920x1200 at ≈ 201.
                foreach (var screen in screenSize)
                {
                    // As in the portrait branch, a landscape input equal to a table entry, such as
                    // 1366x768, is returned unchanged.
                    if (screen == inputScreenSize)
                    {
                        return inputScreenSize;
                    }

                    // Mirror of the portrait filter: entries no taller than they are wide, squares
                    // included.
                    if (screen.Height <= screen.Width)
                    {
                        // Same distance as the portrait branch; for example, 1366x768 against
                        // 1280x800 gives sqrt(32^2+86^2) ≈ 91.8.
                        var tempDist = Math.Sqrt(Math.Pow(screen.Height - inputScreenSize.Height, 2) + Math.Pow(screen.Width - inputScreenSize.Width, 2));

                        // On ties the entry met first wins here as well.
                        if (tempDist < dist)
                        {
                            dist = tempDist;
                            standSize = screen;
                        }
                    }
                }
            }

            // Reached when no exact match was found; holds the closest same-orientation entry.
            return standSize;
        }

        /// <summary>
        /// Entries are width by height and mix portrait, landscape and square sizes; repeats are
        /// harmless but order matters for ties, and entry 0 must stay present because it seeds the
        /// search.
        /// </summary>
        public static Size[] screenSize = new Size[] { 
                    new Size(1080, 1920),
                    new Size(750, 1334),   
                    new Size(750, 1334),  
                    new Size(1080, 1920),  
                    new Size(750, 1334),  
                    new Size(640, 1136),  
                    new Size(2960, 1440),  
                    new Size(1440, 2560),  
                    new Size(2732, 2048),  
                    new Size(1080, 1920),  
                    new Size(2048, 1536),  
                    new Size(1080, 1920),  
                    new Size(768, 1024),  
                    new Size(720, 1280),  
                    new Size(640, 960),  
                    new Size(1440, 2560),  
                    new Size(720, 1280),  
                    new Size(2048, 1536), 
                    new Size(2048, 1536),  
                    new Size(2048, 1536),  
                    new Size(1920, 1080),  
                    new Size(1920, 1080), 
                    new Size(1440, 2560), 
                    new Size(1440, 2560), 
                    new Size(1080, 1920), 
                    new Size(1280, 720), 
                    new Size(1080, 1920), 
                    new Size(1080, 1920), 
                    new Size(2736, 1824), 
                    new Size(1920, 1080), 
                    new Size(1920, 1080), 
                    new Size(1440, 2560), 
                    new Size(1440, 2560), 
                    new Size(1080, 1920), 
                    new Size(1920, 1080), 
                    new Size(1920, 1080), 
                    new Size(1440, 2560), 
                    new Size(1440, 2560), 
                    new Size(1440, 2560), 
                    new Size(1440, 1440), 
                    new Size(1080, 1920), 
                    new Size(1080, 1920), 
                    new Size(1080, 1920), 
                    new Size(800, 1280), 
                    new Size(768, 1280), 
                    new Size(1080, 1920), 
                    new Size(1080, 1920), 
                    new Size(480, 800), 
                    new Size(5120, 2880), 
                    new Size(4096, 2304), 
                    new Size(3840, 2160), 
                    new Size(3840, 2160), 
                    new Size(3000, 2000), 
                    new Size(2960, 1440), 
                    new Size(2880, 1800), 
                    new Size(2736, 1824), 
                    new Size(2560, 1600), 
                    new Size(2560, 1600), 
                    new Size(2560, 1440), 
                    new Size(2560, 1440), 
                    new Size(2560, 1440), 
                    new Size(2560, 1600), 
                    new Size(2560, 1440), 
                    new Size(2560, 1440), 
                    new Size(2560, 1440), 
                    new Size(2560, 1600), 
                    new Size(2560, 1440), 
                    new Size(2560, 1600), 
                    new Size(2304, 1440), 
                    new Size(2160, 1440), 
                    new Size(2160, 4096), 
                    new Size(2160, 3840), 
                    new Size(2048, 1536), 
                    new Size(2048, 1536), 
                    new Size(2048, 1536), 
                    new Size(1921, 1080), 
                    new Size(1920, 1080), 
                    new Size(1920, 1200), 
                    new Size(1920, 1080), 
                    new Size(1920, 1080), 
                    new Size(1920, 1080), 
                    new Size(1920, 1080), 
                    new Size(1920, 1080), 
                    new Size(1920, 1080), 
                    new Size(1920, 1080), 
                    new Size(1920, 1080), 
                    new Size(1920, 1080), 
                    new Size(1920, 1080), 
                    new Size(1920, 1080), 
                    new Size(1920, 1200), 
                    new Size(1920, 1080), 
                    new Size(1920, 1080), 
                    new Size(1920, 1080), 
                    new Size(1920, 1200), 
                    new Size(1680, 1050), 
                    new Size(1600, 1200), 
                    new Size(1600, 900), 
                    new Size(1440, 2560), 
                    new Size(1440, 2560), 
                    new Size(1440, 2560), 
                    new Size(1440, 2560), 
                    new Size(1440, 2560), 
                    new Size(2880, 1800), 
                    new Size(1440, 900), 
                    new Size(1440, 900), 
                    new Size(1440, 900), 
                    new Size(1366, 768), 
                    new Size(1366, 768), 
                    new Size(1366, 768), 
                    new Size(1366, 768), 
                    new Size(1366, 768), 
                    new Size(1366, 768), 
                    new Size(1366, 768), 
                    new Size(1366, 768), 
                    new Size(1280, 800), 
                    new Size(1280, 800), 
                    new Size(1280, 800), 
                    new Size(1280, 800), 
                    new Size(1280, 800), 
                    new Size(1280, 800), 
                    new Size(1280, 720), 
                    new Size(1280, 800), 
                    new Size(1280, 800), 
                    new Size(1280, 800), 
                    new Size(1280, 800), 
                    new Size(1280, 800), 
                    new Size(1280, 800), 
                    new Size(1280, 800), 
                    new Size(1280, 720), 
                    new Size(1280, 720), 
                    new Size(1280, 720), 
                    new Size(1280, 720), 
                    new Size(1280, 720), 
                    new Size(1280, 720), 
                    new Size(1280, 768), 
                    new Size(1280, 720), 
                    new Size(1280, 720), 
                    new Size(1280, 720), 
                    new Size(2560, 1700), 
                    new Size(1280, 800), 
                    new Size(2560, 1600), 
                    new Size(1280, 800), 
                    new Size(1080, 1920), 
                    new Size(1080, 1920), 
                    new Size(1080, 1920), 
                    new Size(1080, 1920), 
                    new Size(1080, 1920), 
                    new Size(1080, 1920), 
                    new Size(1080, 1920), 
                    new Size(1080, 1920), 
                    new Size(1024, 600), 
                    new Size(1024, 600), 
                    new Size(1024, 600), 
                    new Size(1024, 600), 
                    new Size(1024, 600), 
                    new Size(1024, 600), 
                    new Size(2048, 1536), 
                    new Size(1024, 600), 
                    new Size(960, 540), 
                    new Size(960, 540), 
                    new Size(900, 1600), 
                    new Size(854, 480), 
                    new Size(1280, 800), 
                    new Size(800, 1280), 
                    new Size(800, 1280), 
                    new Size(1200, 1920), 
                    new Size(1200, 1920), 
                    new Size(800, 480), 
                    new Size(1536, 2048), 
                    new Size(768, 1024), 
                    new Size(768, 1280), 
                    new Size(768, 1280), 
                    new Size(768, 1280), 
                    new Size(768, 1280), 
                    new Size(768, 1366),
                    new Size(1080, 1920), 
                    new Size(720, 1280), 
                    new Size(720, 1280), 
                    new Size(720, 1280), 
                    new Size(720, 1280), 
                    new Size(800, 1280), 
                    new Size(600, 1024), 
                    new Size(600, 800), 
                    new Size(1200, 1920), 
                    new Size(600, 1024), 
                    new Size(1080, 1920),
                    new Size(540, 960),
                    new Size(540, 960),
                    new Size(800, 1280), 
                    new Size(800, 1280), 
                    new Size(480, 360),
                    new Size(768, 1280), 
                    new Size(768, 1280), 
                    new Size(768, 1280), 
                    new Size(768, 1280), 
                    new Size(1080, 1920), 
                    new Size(720, 1280), 
                    new Size(720, 1280), 
                    new Size(720, 1280), 
                    new Size(540, 960), 
                    new Size(540, 960), 
                    new Size(540, 960), 
                    new Size(720, 720), 
                    new Size(720, 1280),
                    new Size(480, 800), 
                    new Size(480, 800), 
                    new Size(480, 800), 
                    new Size(480, 800), 
                    new Size(480, 800), 
                    new Size(480, 800),
                    new Size(480, 800), 
                    new Size(480, 800), 
                    new Size(480, 854), 
                    new Size(480, 800),
                    new Size(480, 800),
                    new Size(480, 800),
                    new Size(320, 480), 
                    new Size(480, 800), 
                    new Size(3440, 1440)};
    }
}
