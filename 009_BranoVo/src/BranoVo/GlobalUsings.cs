// The wire types, helpers and ini files that the host shares with the viewer (010), written once in 021.
global using RPCViewerDnDUtility.CommonClasses;
global using LanRequestStruct = ObbeZa.FileTransferMainUI.LanRequestStruct;
// The host's own constants (their compressed-file list is 021's).
global using RPCConstants = FileBrowser.cs.RPCConstants;
