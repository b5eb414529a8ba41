// The relay web-socket client, AES and zlib helpers that the viewer shares with the host (009).
global using RPCNinjaWebSocketClient = RPCViewerDnDUtility.CommonClasses.RPCNinjaWebSocketClient;
global using AESEncryptionTool = RPCViewerDnDUtility.CommonClasses.AESEncryptionTool;
global using CompressionHelper = RPCViewerDnDUtility.CommonClasses.CompressionHelper;
// The wire types and helpers that the viewer shares with the host (009), written once in 021.
global using ModuleType = RPCViewerDnDUtility.CommonClasses.ModuleType;
global using LanConnectionType = RPCViewerDnDUtility.CommonClasses.LanConnectionType;
global using HtoVStruct = RPCViewerDnDUtility.CommonClasses.HtoVStruct;
global using HostFileDetails = RPCViewerDnDUtility.CommonClasses.HostFileDetails;
global using WebSockDataString = RPCViewerDnDUtility.CommonClasses.WebSockDataString;
global using EnumeratedItem = RPCViewerDnDUtility.CommonClasses.EnumeratedItem;
global using CArchiveList = RPCViewerDnDUtility.CommonClasses.CArchiveList;
global using WIN32_FIND_DATAW = RPCViewerDnDUtility.CommonClasses.WIN32_FIND_DATAW;
global using IniFile = RPCViewerDnDUtility.CommonClasses.IniFile;
global using IniFileForUnicode = RPCViewerDnDUtility.CommonClasses.IniFileForUnicode;
global using WEBAPICALL = RPCViewerDnDUtility.CommonClasses.WEBAPICALL;
// The UI debounce helper of 008, built here from its file.
global using DebounceDispatcher = ObriTo.DebounceDispatcher;
// The broker's message-to envelope of 004 GalviRio, built here from its file.
global using FTMessageTO = GalviRio.FTMessageTO;
global using FTMessageToDetails = GalviRio.FTMessageToDetails;
// The LAN announcement to the host service, in the field order of both viewers.
global using HostDiscovery = GalviRio.HostDiscovery;
// The host's sign-in kind (AuthType in RPCSettings.ini), the viewer's enum.
global using ConnectionAuthentication = GalviRio.ConnectionAuthentication;
// The broker's host list: the viewer's HostsJsonData, whose entries are the suite's HostDetail.
global using HostsJsonData = GalviRio.HostsJsonData;
global using RemoteHostModel = ObriTo.HostDetail;
