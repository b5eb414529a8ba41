// The relay web-socket client, AES and zlib helpers that the viewer shares with the host (009).
global using RPCNinjaWebSocketClient = RPCViewerDnDUtility.CommonClasses.RPCNinjaWebSocketClient;
global using AESEncryptionTool = RPCViewerDnDUtility.CommonClasses.AESEncryptionTool;
global using CompressionHelper = RPCViewerDnDUtility.CommonClasses.CompressionHelper;
// The UI debounce helper of 008, built here from its file.
global using DebounceDispatcher = ObriTo.DebounceDispatcher;
// The broker's message-to envelope of 004 GalviRio, built here from its file.
global using FTMessageTO = GalviRio.FTMessageTO;
global using FTMessageToDetails = GalviRio.FTMessageToDetails;
