// Classes of the suite (008's files and the ones both programs share), built in ObriTo.csproj.
global using DebounceDispatcher = ObriTo.DebounceDispatcher;
global using NonUIDebounceDispatcher = ObriTo.NonUIDebounceDispatcher;
global using SystemArch = ObriTo.Common.SystemArch;
global using VirtualDisplay = ObriTo.VirtualDisplay;
global using Monitor = ObriTo.Monitor;
global using static ObriTo.VisualTreeExtensions;
global using CWolClient = ObriTo.CWolClient;
global using CBroadCastData = ObriTo.CBroadCastData;
global using CryptLib = ObriTo.CryptLib;
global using HostDetail = ObriTo.HostDetail;
global using RPCPerformancePipe = ObriTo.RPCPerformancePipe;
global using MultipleMonitorMsg = ObriTo.MultipleMonitorMsg;
global using UpgradeBox = ObriTo.UpgradeBox;
global using StickyNote = ObriTo.StickyNote;
global using WhiteBoardToolbar = ObriTo.WhiteBoardToolbar;
