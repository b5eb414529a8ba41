using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Media;

namespace ObbeZa
{
    /// <summary>
    /// One row of a pane's listing (file, folder, drive or special folder), local or remote.
    /// The listing code fills it under two sets of names (Folder/Image and FileOrFolderName/
    /// FileOrFolderImage); each pair is one value.
    /// </summary>
    public class FolderItem : INotifyPropertyChanged
    {
        public bool _isFolder;
        public string _displayName;
        ImageSource image;
        string modifiedDate;
        string size;

        public event PropertyChangedEventHandler PropertyChanged;

        void Changed([CallerMemberName] string name = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        public string Path { get; set; }
        public int nType { get; set; }
        public bool isFolder { get => _isFolder; set => _isFolder = value; }
        public bool isDirectory { get => _isFolder; set => _isFolder = value; }
        public bool isHidden { get; set; }
        public string driveType { get; set; }
        public bool IsEncryptedDrive { get; set; }
        public string FolderItemType { get; set; }
        public string AvailableFreeSpace { get; set; }
        public string TotalSpace { get; set; }
        public string FileSystem { get; set; }
        public long SizeInBytes { get; set; }
        public long FileSizeBytes { get => SizeInBytes; set => SizeInBytes = value; }

        public string Folder { get => _displayName; set { _displayName = value; Changed(); Changed(nameof(DisplayName)); } }
        public string FileOrFolderName { get => Folder; set => Folder = value; }
        public string DisplayName => Folder;

        public ImageSource Image { get => image; set { image = value; Changed(); } }
        public ImageSource FileOrFolderImage { get => Image; set => Image = value; }

        public string ModifiedDate { get => modifiedDate; set { modifiedDate = value; Changed(); } }
        public string DateTimeDesc { get => ModifiedDate; set => ModifiedDate = value; }
        public System.DateTime ModifiedDateSort => System.DateTime.TryParse(ModifiedDate, out System.DateTime date) ? date : System.DateTime.MinValue;

        public string Size { get => size; set { size = value; Changed(); } }
        public string FileSizeDesc { get => Size; set => Size = value; }
    }

    /// <summary>One transfer job in the queue view, updated while it runs on its channel.</summary>
    public class ProgressBarViewModel : INotifyPropertyChanged
    {
        string displayStatus;
        string displayFilePath;
        string cancelToolTip;
        bool isTransferGoingOn;
        bool isTransferCompleted;
        double progressBarValue;
        bool isError;
        string displayError;
        string displayColor;
        System.Windows.Visibility showProgressText = System.Windows.Visibility.Visible;
        string filesDetails;
        string filesCount;
        string speed;
        bool isDetailsEnabled;

        public event PropertyChangedEventHandler PropertyChanged;

        void Changed([CallerMemberName] string name = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        public int TransferIndex { get; set; }
        public int ChannelNumber { get; set; }
        public string TransferType { get; set; }
        public string LocalPath { get; set; }
        public string RemotePath { get; set; }
        public string DisplayName { get; set; }
        public int NumberOfSelectedItems { get; set; }
        public bool IsSingleSelectedItemFolder { get; set; }
        public string ProgressBarDisplayStatus { get => displayStatus; set { displayStatus = value; Changed(); } }
        public string ProgressBarDisplayFilePath { get => displayFilePath; set { displayFilePath = value; Changed(); } }
        public string ProgressBarCancelToolTip { get => cancelToolTip; set { cancelToolTip = value; Changed(); } }
        public bool IsTransferGoingOn { get => isTransferGoingOn; set { isTransferGoingOn = value; Changed(); } }
        public bool IsTransferCompleted { get => isTransferCompleted; set { isTransferCompleted = value; Changed(); } }
        public double ProgressBarValue { get => progressBarValue; set { progressBarValue = value; Changed(); } }
        public bool IsError { get => isError; set { isError = value; Changed(); } }
        public string DisplayError { get => displayError; set { displayError = value; Changed(); } }
        public string ProgressBarDisplayColor { get => displayColor; set { displayColor = value; Changed(); } }
        public System.Windows.Visibility ShowProgressText { get => showProgressText; set { showProgressText = value; Changed(); } }
        public string ProgressBarFilesDetails { get => filesDetails; set { filesDetails = value; Changed(); } }
        public string ProgressBarFilesCount { get => filesCount; set { filesCount = value; Changed(); } }
        public string ProgressBarSpeed { get => speed; set { speed = value; Changed(); } }
        public bool IsDetailsEnabled { get => isDetailsEnabled; set { isDetailsEnabled = value; Changed(); } }
    }

    /// <summary>A queued transfer request: the selection, both pane paths and the direction ("v2h" or "h2v").</summary>
    public class MultipleSelectedJson
    {
        public List<FolderItem> SelectedInputList { get; set; }
        public string LeftPath { get; set; }
        public string RightPath { get; set; }
        public string TransferType { get; set; }
        public int tansferindex { get; set; }
        public bool DragnDrop { get; set; }
    }
}
