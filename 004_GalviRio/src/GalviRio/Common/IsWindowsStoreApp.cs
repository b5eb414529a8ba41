using System;
using System.IO;
using System.Reflection;

namespace GalviRio
{
    /// <summary>
    /// Whether this viewer runs as a Store package, and its package data folder then.
    /// </summary>
    public class IsWindowsStoreApp
    {
        static readonly IsWindowsStoreApp instance = new IsWindowsStoreApp();
        public static IsWindowsStoreApp GetInstance => instance;

        /// <summary>Store packages are installed under a WindowsApps folder.</summary>
        public bool IsWindowsStoreAppUI()
        {
            return (Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty).Contains("WindowsApps");
        }

        /// <summary>
        /// The package's LocalState folder, ending in a separator: the package folder is the one
        /// under %LOCALAPPDATA%\Packages whose name starts with the package name of the install path.
        /// </summary>
        public string GetApplicationDataPath()
        {
            string packages = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Packages");
            string installFolder = Path.GetFileName(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty);
            string packageName = installFolder.Split('_')[0];
            if (Directory.Exists(packages))
            {
                foreach (string folder in Directory.GetDirectories(packages, packageName + "_*"))
                    return Path.Combine(folder, "LocalState") + Path.DirectorySeparatorChar;
            }
            return Path.Combine(packages, installFolder, "LocalState") + Path.DirectorySeparatorChar;
        }
    }
}
