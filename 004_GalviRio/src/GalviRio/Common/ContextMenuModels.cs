/*
 * Holds the show and hide flags of a host's and a group's context menus and derives from them
 * which separators to draw and whether the menu shows at all. A region counts as visible when any
 * of its entry flags is set. The desktop-shortcut region takes its visibility from its submenu.
 * Every derived value is recomputed from the flags on each read, so setting a flag needs no
 * further call.
 */
using System;
using System.Linq;

namespace GalviRio
{
    /// <summary>
    /// Which entries of a host's context menu are shown, in its seven regions. A separator shows
    /// when some region before it and the region right after it have an entry to show.
    /// </summary>
    public class HostContextMenu : IDisposable
    {
        public HostRegion1 contextMenuRegion1 { get; set; } = new HostRegion1();
        public HostRegion2 contextMenuRegion2 { get; set; } = new HostRegion2();
        public HostRegion3 contextMenuRegion3 { get; set; } = new HostRegion3();
        public HostRegion4 contextMenuRegion4 { get; set; } = new HostRegion4();
        public HostRegion5 contextMenuRegion5 { get; set; } = new HostRegion5();
        public HostRegion6 contextMenuRegion6 { get; set; } = new HostRegion6();
        public HostRegion7 contextMenuRegion7 { get; set; } = new HostRegion7();

        /// <summary>
        /// A fresh array on each read, with index 0 for region 1 through index 6 for region 7.
        /// </summary>
        bool[] Regions => new[]
        {
            contextMenuRegion1.DisableNow || contextMenuRegion1.ClassicViewer || contextMenuRegion1.CommandLineViewer,
            contextMenuRegion2.SelfPersonalKey || contextMenuRegion2.ShareComputer || contextMenuRegion2.ManageShare || contextMenuRegion2.EnableBackup,
            contextMenuRegion3.Rename || contextMenuRegion3.Move || contextMenuRegion3.Comments,
            contextMenuRegion4.DesktopShortcut,
            contextMenuRegion5.Restart || contextMenuRegion5.RestartSafe,
            contextMenuRegion6.ClearCredentials,
            contextMenuRegion7.Remove
        };

        /// <summary>
        /// Separator(after) sits between region after and region after+1. With only regions 1 and 3
        /// shown, the array starts [true, false, true]. Separator1 is false because regions[1] is
        /// false. Separator2 is true because regions[0] and regions[2] are both true. So a hidden
        /// region never leaves two separators side by side.
        /// </summary>
        bool Separator(int after)
        {
            bool[] regions = Regions;
            return regions.Take(after).Any(v => v) && regions[after];
        }

        public bool Separator1 => Separator(1);
        public bool Separator2 => Separator(2);
        public bool Separator3 => Separator(3);
        public bool Separator4 => Separator(4);
        public bool Separator5 => Separator(5);
        public bool Separator6 => Separator(6);

        /// <summary>
        /// False when every region is empty, which also makes every separator false.
        /// </summary>
        public bool IsContextMenuVisible => Regions.Any(v => v);

        /// <summary>
        /// Only region 1 implements IDisposable, so only it is disposed here.
        /// </summary>
        public void Dispose()
        {
            contextMenuRegion1.Dispose();
        }
    }

    public class HostRegion1 : IDisposable
    {
        public bool DisableNow { get; set; }
        public bool ClassicViewer { get; set; }
        public bool CommandLineViewer { get; set; }
        public void Dispose() { }
    }

    public class HostRegion2
    {
        public bool SelfPersonalKey { get; set; }
        public bool ShareComputer { get; set; }
        public bool ManageShare { get; set; }
        public bool EnableBackup { get; set; }
    }

    public class HostRegion3
    {
        public bool Rename { get; set; }
        public bool Move { get; set; }
        public bool Comments { get; set; }
    }

    public class HostRegion4
    {
        public ContextMenuRegion4Sub DesktopShortcutRegion { get; set; } = new ContextMenuRegion4Sub();
        /// <summary>
        /// A null submenu hides the entry. Otherwise the entry shows when either half of the
        /// submenu has an entry.
        /// </summary>
        public bool DesktopShortcut => DesktopShortcutRegion != null && DesktopShortcutRegion.IsRegionVisible;
    }

    public class HostRegion5
    {
        public bool Restart { get; set; }
        public bool RestartSafe { get; set; }
    }

    public class HostRegion6
    {
        public bool ClearCredentials { get; set; }
    }

    public class HostRegion7
    {
        public bool Remove { get; set; }
    }

    /// <summary>The desktop-shortcut submenu: remote access and file transfer entries.</summary>
    public class ContextMenuRegion4Sub
    {
        public ShortcutRegion4Sub1 contextMenuRegion4Sub1 { get; set; } = new ShortcutRegion4Sub1();
        public ShortcutRegion4Sub2 contextMenuRegion4Sub2 { get; set; } = new ShortcutRegion4Sub2();

        /// <summary>
        /// Each half shows when it has either its create or its delete entry.
        /// </summary>
        bool Sub1 => contextMenuRegion4Sub1.CreateRemoteAccessShortcut || contextMenuRegion4Sub1.DeleteRemoteAccessShortcut;
        bool Sub2 => contextMenuRegion4Sub2.CreateFileTransferShortcut || contextMenuRegion4Sub2.DeleteFileTransferShortcut;

        /// <summary>
        /// A separator only when both the remote-access half and the file-transfer half have an
        /// entry to show.
        /// </summary>
        public bool Region4SubSeparator => Sub1 && Sub2;
        public bool IsRegionVisible => Sub1 || Sub2;
    }

    public class ShortcutRegion4Sub1
    {
        public bool CreateRemoteAccessShortcut { get; set; }
        public bool DeleteRemoteAccessShortcut { get; set; }
    }

    public class ShortcutRegion4Sub2
    {
        public bool CreateFileTransferShortcut { get; set; }
        public bool DeleteFileTransferShortcut { get; set; }
    }

    /// <summary>Which entries of a group's context menu are shown.</summary>
    public class GroupContextMenu
    {
        public GroupRegion1 contextMenuRegion1 { get; set; } = new GroupRegion1();
        public GroupRegion2 contextMenuRegion2 { get; set; } = new GroupRegion2();

        /// <summary>
        /// The one group separator sits between rename/delete and create, and shows only when both
        /// sides have an entry.
        /// </summary>
        public bool Separator1 => (contextMenuRegion1.RenameGroup || contextMenuRegion1.DeleteGroup) && contextMenuRegion2.CreateGroup;
        public bool IsContextMenuVisible => contextMenuRegion1.RenameGroup || contextMenuRegion1.DeleteGroup || contextMenuRegion2.CreateGroup;
    }

    public class GroupRegion1
    {
        public bool RenameGroup { get; set; }
        public bool DeleteGroup { get; set; }
    }

    public class GroupRegion2
    {
        public bool CreateGroup { get; set; }
    }
}
