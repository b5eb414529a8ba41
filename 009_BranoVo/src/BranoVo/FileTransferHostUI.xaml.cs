/*
 * Host side of a remote file-transfer session, reading length-prefixed commands from a viewer and
 * answering over the same shared socket layer. StartConnection picks a LAN, WebSocket or
 * print-only channel from App.connType, restarts the WebSocket receive thread, and for file
 * transfer starts a second reader thread for stop and UDP control messages. Search and upload
 * requests are read on the caller's thread, then handed to new STA threads. Those threads report
 * back through SendSearchJsonData and SendUploadJsonData. Each of these holds its own lock, so a
 * frame from one thread is written whole before another thread's frame starts. Per-connection
 * state lives in dictionaries keyed by the connection number or transfer index, including abort
 * flags, search thread lists, host connection objects and upload objects.
 */
using Newtonsoft.Json;
using BranoVo.Properties;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Resources;
using System.Windows.Threading;
namespace BranoVo
{
	public partial class FileTransferHostUI : Window, IComponentConnector
	{
		/// <summary>
		/// Reads a 4-byte length on connection 0, then that many bytes, and stores them as UTF-8
		/// text in App.ViewerSessionId. A failed read is only logged, so ViewerSessionId keeps its
		/// previous value.
		/// </summary>
		private void GetSessionIdFromViewer()
		{
			try
			{
				byte[] lengthBytes = new byte[4];
				SocketCommunication.GetInstance.Receive(ref lengthBytes, 4, 0, 0, false);
				int sessionIdLength = BitConverter.ToInt32(lengthBytes, 0);
				FileBrowser.cs.RPCFTLog.WriteLogFile("Receive Session Id Len: " + sessionIdLength.ToString());
				byte[] sessionIdBytes = this.ReceivePayload(sessionIdLength, 0, false);
				App.ViewerSessionId = Encoding.UTF8.GetString(sessionIdBytes, 0, sessionIdLength);
				FileBrowser.cs.RPCFTLog.WriteLogFile("Receive Session Id received.");
			}
			catch (Exception ex)
			{
				FileBrowser.cs.RPCFTLog.WriteLogFile("E @ GetSessionIdFromViewer : " + ex.ToString());
			}
		}
		/// <summary>
		/// Collects exactly len bytes from the shared socket, in chunks of at most 64 KiB, into one
		/// array. For len 150000 the chunk is 65536 bytes, and reads of 65536, 65536 and 18928
		/// bytes follow. For len 0 the loop never runs and an empty array comes back. A negative
		/// length, such as a corrupt prefix, throws before any read.
		/// </summary>
		private byte[] ReceivePayload(int len, int con, bool transfer)
		{
			if (len < 0)
			{
				throw new InvalidDataException("Invalid payload length: " + len.ToString());
			}
			using (MemoryStream memoryStream = new MemoryStream())
			{
				byte[] chunk = new byte[Math.Min(len, 65536)];
				int remaining = len;
				while (remaining > 0)
				{
					int count = Math.Min(remaining, chunk.Length);
					// Exactly count bytes are appended after each call, so this relies on Receive
					// filling the requested count into the front of chunk.
					SocketCommunication.GetInstance.Receive(ref chunk, count, 0, con, transfer);
					memoryStream.Write(chunk, 0, count);
					remaining -= count;
				}
				return memoryStream.ToArray();
			}
		}
		/// <summary>
		/// Same chunked assembly as ReceivePayload, but it reads from the LAN string socket through
		/// ReadDataFromLanSecond. That method throws if the peer closes mid-payload.
		/// </summary>
		private byte[] ReadLanSecondPayload(int len)
		{
			if (len < 0)
			{
				throw new InvalidDataException("Invalid payload length: " + len.ToString());
			}
			using (MemoryStream memoryStream = new MemoryStream())
			{
				byte[] chunk = new byte[Math.Min(len, 65536)];
				int remaining = len;
				while (remaining > 0)
				{
					int count = Math.Min(remaining, chunk.Length);
					this.ReadDataFromLanSecond(ref chunk, count);
					memoryStream.Write(chunk, 0, count);
					remaining -= count;
				}
				return memoryStream.ToArray();
			}
		}
		/// <summary>
		/// Connects only when the process got at least 4 arguments, or when running on Windows XP.
		/// Otherwise nothing is started here.
		/// </summary>
		public void InitializeClientSocket()
		{
			FileBrowser.cs.RPCFTLog.WriteLogFile("InitializeClientSocket");
			try
			{
				if (App.NoOfArguements >= 4 || App.GetOSName().Trim() == "Windows XP")
				{
					if (App.HostModule == ModuleType.FileTransfer)
					{
						this.UpdateUI(strings.String_Filetransferwindowopenedforaremotetransfer);
					}
					this.StartConnection(false);
				}
			}
			catch (Exception ex)
			{
				FileBrowser.cs.RPCFTLog.WriteLogFile("E @ InitializeClientSocket : " + ex.ToString());
			}
		}
		/// <summary>
		/// Entry point for first connects and reconnects. It tears down any LAN main socket, sets
		/// the identity string and topic ID, and opens the channel chosen by App.connType (1 and 3
		/// LAN, 2/4/6 WebSocket, 5 print WebSocket). It then starts the receivers that go with that
		/// channel. Errors are logged and not rethrown, so callers learn of failure only through
		/// flags such as WSFailed.
		/// </summary>
		public void StartConnection(bool reconnection)
		{
			try
			{
				FileBrowser.cs.RPCFTLog.WriteLogFile("Starting Connection reconnection : " + reconnection.ToString() + ", connType : " + App.connType.ToString());
				this.IsWSConnSuccess = false;
				this.CloseLanMainSocketIfRunning();
				IniFile iniFile = new IniFile("RPCSettings.ini");
				string username = iniFile.Read("Username", "DesktopIconClick");
				iniFile.Read("unicode", "FTAuth");
				// App.unicode chooses the identity sent for the connection. "2" joins the viewer
				// and host MAC IDs with an underscore, "1" uses the host MAC alone, and any other
				// value uses the host description.
				if (App.unicode == "2")
				{
					App.connFromMacIdOrHostdesc = App.viewerMacId + "_" + App.HostMacID;
				}
				else if (App.unicode == "1")
				{
					App.connFromMacIdOrHostdesc = App.HostMacID;
				}
				else
				{
					App.connFromMacIdOrHostdesc = App.hostdesc;
				}
				this.OwnerTopicID = iniFile.Read(username, "AT");
				this.LANFailed = false;
				if (App.connType == 1)
				{
					FileBrowser.cs.RPCFTLog.WriteLogFile("initializeClientSocketForLan StartConnection Viewer");
					this.InitializeViewerFTLanConnection();
				}
				else if (App.connType == 2)
				{
					FileBrowser.cs.RPCFTLog.WriteLogFile("initializeClientSocketForWebSocket StartConnection Viewer");
					this.InitializeClientSocketForWebSocket(false);
				}
				else if (App.connType == 3)
				{
					FileBrowser.cs.RPCFTLog.WriteLogFile("initializeClientSocketForLan StartConnection Suite");
					this.InitializeSuiteFTLanConnection();
				}
				else if (App.connType == 4 || App.connType == 6)
				{
					FileBrowser.cs.RPCFTLog.WriteLogFile("initializeClientSocketForWebSocket StartConnection Suite");
					this.InitializeClientSocketForWebSocket(true);
				}
				else if (App.connType == 5)
				{
					// For the print channel on a first connect, the window is hidden and kept off
					// the taskbar. A reconnect leaves the window as it is.
					if (!reconnection)
					{
						base.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(delegate
						{
							this.FTHost.Visibility = Visibility.Hidden;
							base.Title = "CalvaBex";
							this.FTHost.ShowInTaskbar = false;
							base.Hide();
						}));
					}
					FileBrowser.cs.RPCFTLog.WriteLogFile("InitializeRPCPrintClientSocketForWebSocket StartConnection");
					this.InitializeRPCPrintClientSocketForWebSocket();
				}
				if (App.connType == 1 || App.connType == 3)
				{
					this.UpdateElementsPostLanConnection();
				}
				else if (App.connType == 2 || App.connType == 4 || App.connType == 6)
				{
					// The receive thread is rebuilt only when the WebSocket setup did not fail and
					// the client reports a live connection. An old thread is aborted first so that
					// two readers never compete for the same socket.
					if (!this.WSFailed)
					{
						if (this.webSockClient != null)
						{
							if (this.webSockClient.isConnected)
							{
								if (App.HostModule == ModuleType.FileTransfer || App.HostModule == ModuleType.Printer)
								{
									if (this.ReceiveThread != null && this.ReceiveThread.IsAlive)
									{
										this.ReceiveThread.Abort();
									}
									this.ReceiveThread = null;
									Thread.Sleep(10);
									this.ReceiveThread = new Thread(new ThreadStart(this.ReceiveDataFromWebSocketHost));
									this.ReceiveThread.SetApartmentState(ApartmentState.STA);
									if (this.ReceiveThread != null)
									{
										this.ReceiveThread.Start();
									}
								}
								else if (App.HostModule == ModuleType.CommandLine)
								{
									// The command-line host object is created once and reused on
									// later reconnects.
									if (this.CMDHostConsoleObj == null)
									{
										this.CMDHostConsoleObj = new CommandLineHost();
									}
									this.CMDHostConsoleObj.StartCommandLine(this, "tcp");
								}
							}
							else
							{
								if (this.webSockClient != null)
								{
									this.webSockClient.CloseConnection();
								}
								FileBrowser.cs.RPCFTLog.WriteLogFile("WEBSOCK: Socket not connected...in Reconnection");
							}
						}
					}
					else
					{
						// On a failed WebSocket setup, the cursor override is reset on the UI
						// thread, because Mouse.OverrideCursor is a UI-thread property.
						base.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(delegate
						{
							System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
						}));
					}
				}
				else if (App.connType == 5)
				{
					if (!this.WSFailed)
					{
						if (this.webSockClient != null)
						{
							if (this.webSockClient.isConnected)
							{
								if (this.ReceiveThread != null && this.ReceiveThread.IsAlive)
								{
									this.ReceiveThread.Abort();
								}
								this.ReceiveThread = null;
								Thread.Sleep(10);
								this.ReceiveThread = new Thread(new ThreadStart(this.ReceiveDataFromWebSocketHost));
								this.ReceiveThread.SetApartmentState(ApartmentState.STA);
								if (this.ReceiveThread != null)
								{
									this.ReceiveThread.Start();
								}
							}
							else
							{
								if (this.webSockClient != null)
								{
									this.webSockClient.CloseConnection();
								}
								FileBrowser.cs.RPCFTLog.WriteLogFile("WEBSOCK: Socket not connected...in Reconnection");
							}
						}
					}
					else
					{
						base.Dispatcher.Invoke(DispatcherPriority.Normal, new MethodInvoker(delegate
						{
							System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
						}));
					}
				}
				// The second string channel only serves file transfer, and only when the WebSocket
				// setup did not fail. The print-only connection type 5 never gets it.
				if (App.HostModule == ModuleType.FileTransfer && !this.WSFailed && App.connType != 5)
				{
					this.LaunchStringChannelSocket();
				}
			}
			catch (Exception ex)
			{
				FileBrowser.cs.RPCFTLog.WriteLogFile("E @ StartConnection : " + ex.ToString());
			}
		}
		/// <summary>
		/// Aborts any running second-channel reader before starting a new one, so each reconnect
		/// leaves one reader thread.
		/// </summary>
		private void LaunchStringChannelSocket()
		{
			this.AbortStringChannelSocketThread();
			this.MainChannelStringThread = new Thread(new ThreadStart(this.ReceiveDataForSecondConn));
			this.MainChannelStringThread.SetApartmentState(ApartmentState.STA);
			this.MainChannelStringThread.Start();
		}
		private void AbortStringChannelSocketThread()
		{
			if (this.MainChannelStringThread != null && this.MainChannelStringThread.IsAlive)
			{
				this.MainChannelStringThread.Abort();
			}
		}
		/// <summary>
		/// Runs until aborted, reading control messages from the second channel. The connection
		/// type is rechecked on every pass. On LAN it reads a 1-byte opcode: 45 stops engines 0 and
		/// 2 and deletes their last temp files, and 71 is followed by a length-prefixed JSON
		/// message. On WebSocket the raw string "45" does the same stop, and any other string is
		/// parsed as JSON.
		/// </summary>
		private void ReceiveDataForSecondConn()
		{
			try
			{
				while (true)
				{
					if (App.connType == 1 || App.connType == 3)
					{
						// Until the LAN string socket exists, this keeps looping with no delay.
						if (this.LANStringSocket == null)
						{
							continue;
						}
						byte[] buffer = new byte[1];
						FileBrowser.cs.RPCFTLog.WriteLogFileWSstring("LAN : Ready to receive data in Second Connection.");
						this.ReadDataFromLanSecond(ref buffer, 1);
						int opcode = buffer[0];
						switch (opcode)
						{
							case 45:
								FileBrowser.cs.RPCFTLog.WriteLogFile("Stop H2V file transfer received.");
								App.stopFTDic[0] = true;
								App.stopFTDic[2] = true;
								this.DeleteLastTempFile(0);
								this.DeleteLastTempFile(2);
								continue;
							case 71:
								this.ReadLanSecondJsonData();
								continue;
						}
						FileBrowser.cs.RPCFTLog.WriteLogFile("Unknown type in second conn received.");
					}
					else
					{
						// Connection types other than 1, 2, 3, 4 and 6 (for example the print type
						// 5) just keep looping without reading anything.
						if (App.connType != 2 && App.connType != 4)
						{
							if (App.connType != 6)
							{
								continue;
							}
						}
						if (this.webSockClient != null)
						{
							if (this.webSockClient.isConnected)
							{
								FileBrowser.cs.RPCFTLog.WriteLogFileWSstring("Websock : Ready to receive data in Second Connection.");
								string message = string.Empty;
								message = this.webSockClient.RecieveDataAsString(0);
								FileBrowser.cs.RPCFTLog.WriteLogFileWSstring("string data : " + message);
								if (message == (45).ToString())
								{
									FileBrowser.cs.RPCFTLog.WriteLogFile("Stop H2V file transfer received.");
									App.stopFTDic[0] = true;
									App.stopFTDic[2] = true;
									Thread.Sleep(100);
									this.DeleteLastTempFile(0);
									this.DeleteLastTempFile(2);
								}
								else
								{
									this.ReadStringWebSocketData(message);
								}
							}
							else
							{
								FileBrowser.cs.RPCFTLog.WriteLogFile("websock not connected.");
								// While the WebSocket is down, the loop polls once a second
								// instead of spinning.
								Thread.Sleep(1000);
							}
						}
					}
				}
			}
			catch (ThreadAbortException)
			{
				FileBrowser.cs.RPCFTLog.WriteLogFile("Second connection was forcefully closed");
			}
			catch (Exception ex)
			{
				FileBrowser.cs.RPCFTLog.WriteLogFile("Exception in ReceiveDataForSecondConn " + ex.ToString());
				FileBrowser.cs.RPCFTLog.WriteLogFile("Second Conn Closed.");
			}
		}
		/// <summary>
		/// Parses one WebSocket control string as WebSockDataString and dispatches on its protocol
		/// number: 45 stops a transfer, and 137, 138 and 139 handle UDP pairing info, UDP stop and
		/// UDP start for the given con. Text that fails to parse, or parses to null, is ignored
		/// silently.
		/// </summary>
		private void ReadStringWebSocketData(string json)
		{
			try
			{
				WebSockDataString webSockDataString = null;
				try
				{
					webSockDataString = JsonConvert.DeserializeObject<WebSockDataString>(json);
				}
				catch (Exception)
				{
				}
				if (webSockDataString != null)
				{
					int protocol = webSockDataString.protocol;
					switch (protocol)
					{
						case 45:
						{
							this.StopGoingTransfer(webSockDataString.con);
							return;
						}
						default:
							switch (protocol)
							{
								case 137:
								{
									this.RecieveUDPRemotePairInfo(webSockDataString.information, webSockDataString.con);
									return;
								}
								case 138:
								{
									this.StopUdpConnection(webSockDataString.con);
									return;
								}
								case 139:
								{
									FileBrowser.cs.RPCFTLog.WriteLogFileWSstring("StartUDPConnection : " + webSockDataString.con.ToString());
									this.StartUDPConnection(webSockDataString.con);
									return;
								}
							}
							FileBrowser.cs.RPCFTLog.WriteLogFile("Unknown type in second conn ReadStringWebSocketData received.");
							return;
					}
				}
			}
			catch (Exception ex)
			{
				FileBrowser.cs.RPCFTLog.WriteLogFile("E @ ReadStringWebSocketData : " + ex.ToString());
			}
		}
		/// <summary>
		/// Fills buffer[0..len) from the LAN string socket, continuing from the offset after each
		/// partial Receive. A 0-byte receive means the peer closed, so an IOException ends the
		/// caller's loop. The loop also ends once the socket reports it is no longer connected,
		/// with whatever bytes have arrived.
		/// </summary>
		private void ReadDataFromLanSecond(ref byte[] buffer, int len)
		{
			int remaining = len;
			do
			{
				int offset = len - remaining;
				int received = this.LANStringSocket.Receive(buffer, offset, remaining, SocketFlags.None);
				if (received == 0)
				{
					throw new IOException("LAN second connection closed by peer.");
				}
				remaining -= received;
			}
			while (remaining > 0 && this.LANStringSocket.Connected);
		}
		/// <summary>
		/// Reads a 4-byte length (in the machine byte order BitConverter uses) followed by UTF-8
		/// JSON from the LAN second channel, under a lock so the two reads stay paired. Only
		/// protocol 45 is acted on. It raises the stop flag for con, and also for con+1 when the
		/// peer's version supports dual engines. After a 100 ms pause it deletes the last temp file
		/// of each stopped engine.
		/// </summary>
		private void ReadLanSecondJsonData()
		{
			try
			{
				lock (this._lockLanSecondRecieveObject)
				{
					byte[] lengthBytes = new byte[4];
					this.ReadDataFromLanSecond(ref lengthBytes, 4);
					int jsonLength = BitConverter.ToInt32(lengthBytes, 0);
					byte[] jsonBytes = this.ReadLanSecondPayload(jsonLength);
					string json = Encoding.UTF8.GetString(jsonBytes);
					FileBrowser.cs.RPCFTLog.WriteLogFileWSstring("ReadLanSecondJsonData json : " + json);
					LanSecondJson lanSecondJson = new LanSecondJson();
					try
					{
						lanSecondJson = JsonConvert.DeserializeObject<LanSecondJson>(json);
					}
					catch (Exception)
					{
					}
					if (lanSecondJson != null && lanSecondJson.protocol == 45)
					{
						FileBrowser.cs.RPCFTLog.WriteLogFile("Stop H2V file transfer received : " + lanSecondJson.con.ToString());
						App.stopFTDic[lanSecondJson.con] = true;
						if (this.VersionCheckForDualEngineSupport())
						{
							App.stopFTDic[lanSecondJson.con + 1] = true;
						}
						Thread.Sleep(100);
						this.DeleteLastTempFile(lanSecondJson.con);
						if (this.VersionCheckForDualEngineSupport())
						{
							this.DeleteLastTempFile(lanSecondJson.con + 1);
						}
					}
				}
			}
			catch (Exception ex)
			{
				FileBrowser.cs.RPCFTLog.WriteLogFile("E @ ReadLanSecondJsonData : " + ex.ToString());
			}
		}
		/// <summary>
		/// Reads the index of a new transfer connection from the main channel, then any extra setup
		/// data the peer's version sends. The reads must follow the order the viewer writes them.
		/// For LAN, a client or dynamic client receives a port number, while a dynamic server opens
		/// a local port and sends its number back. For WebSocket types 2 and 4, a length-prefixed
		/// proxy string replaces App.bestProxy. freePort stays 0 when no branch supplies one.
		/// </summary>
		private void GetConnectionIndex()
		{
			try
			{
				byte[] indexBytes = new byte[4];
				SocketCommunication.GetInstance.Receive(ref indexBytes, 4, 0, 0, false);
				int connectionIndex = BitConverter.ToInt32(indexBytes, 0);
				FileBrowser.cs.RPCFTLog.WriteLogFile("Get Index : " + connectionIndex.ToString());
				int freePort = 0;
				string vproxy = App.bestProxy;
				if (App.connType == 1 || App.connType == 3)
				{
					if (this.VersionCheckForDynamicClientServerSupport())
					{
						if (this.lanConnectionType == LanConnectionType.client || this.lanConnectionType == LanConnectionType.dynamicclient)
						{
							byte[] portBytes = new byte[4];
							SocketCommunication.GetInstance.Receive(ref portBytes, 4, 0, 0, false);
							freePort = BitConverter.ToInt32(portBytes, 0);
							FileBrowser.cs.RPCFTLog.WriteLogFile("Get FreePort : " + freePort.ToString());
						}
						else if (this.lanConnectionType == LanConnectionType.dynamicserver)
						{
							freePort = this.GetOpenPort();
							FileBrowser.cs.RPCFTLog.WriteLogFile("FreePort : " + freePort.ToString());
							byte[] buffer = BitConverter.GetBytes(freePort);
							SocketCommunication.GetInstance.Send(buffer, 4, 0, false);
						}
					}
					else if (this.VersionCheckForPortNumberMultipleLanConnection())
					{
						byte[] portBytes = new byte[4];
						SocketCommunication.GetInstance.Receive(ref portBytes, 4, 0, 0, false);
						freePort = BitConverter.ToInt32(portBytes, 0);
						FileBrowser.cs.RPCFTLog.WriteLogFile("Get FreePort : " + freePort.ToString());
					}
				}
				else if ((App.connType == 2 || App.connType == 4) && this.VersionCheckForDynamicBestProxySupport())
				{
					byte[] lengthBytes = new byte[4];
					SocketCommunication.GetInstance.Receive(ref lengthBytes, 4, 0, 0, false);
					int proxyLength = BitConverter.ToInt32(lengthBytes, 0);
					byte[] proxyBytes = this.ReceivePayload(proxyLength, 0, false);
					vproxy = Encoding.UTF8.GetString(proxyBytes);
				}
				FileBrowser.cs.RPCFTLog.WriteLogFile("vproxy : " + vproxy);
				// The connection is started on its own thread so that this reader can return to
				// the main channel without waiting for the new connection to finish.
				Thread thread = new Thread(delegate()
				{
					this.StartNewConnectionwithIndex(connectionIndex, freePort, vproxy);
				});
				thread.SetApartmentState(ApartmentState.STA);
				thread.Start();
			}
			catch (Exception ex)
			{
				FileBrowser.cs.RPCFTLog.WriteLogFile("E @ GetConnectionIndex : " + ex.ToString());
			}
		}
		/// <summary>
		/// Keeps one HostMainClass per connection index. A repeated index reuses the existing
		/// object and calls StartConnection on it again with the new port and proxy.
		/// </summary>
		private void StartNewConnectionwithIndex(int nIndex, int FreePort, string vproxy)
		{
			try
			{
				if (!this.HostMainClassDic.ContainsKey(nIndex))
				{
					this.HostMainClassDic[nIndex] = new HostMainClass(this, nIndex);
				}
				this.HostMainClassDic[nIndex].StartConnection(FreePort, vproxy);
			}
			catch (Exception ex)
			{
				FileBrowser.cs.RPCFTLog.WriteLogFile(nIndex.ToString() + " -> E @ StartNewConnectionwithIndex 2 : " + ex.ToString());
			}
		}
		/// <summary>
		/// Reads a length-prefixed search request for connection con. A length of zero or less sets
		/// the abort flag for con, which every running search thread for con checks. A real request
		/// clears the flag and runs the search on a new thread, so the reader is not blocked.
		/// </summary>
		public void SendSearchJsonDataToViewer(int con = 0, bool transfer = false)
		{
			string searchinputjson;
			try
			{
				int jsonLength = 0;
				byte[] lengthBytes = new byte[4];
				SocketCommunication.GetInstance.Receive(ref lengthBytes, 4, 0, con, transfer);
				jsonLength = BitConverter.ToInt32(lengthBytes, 0);
				if (jsonLength <= 0)
				{
					App.bAbortSearchDic[con] = true;
				}
				else
				{
					byte[] jsonBytes = this.ReceivePayload(jsonLength, con, transfer);
					searchinputjson = Encoding.UTF8.GetString(jsonBytes, 0, jsonLength);
					FileBrowser.cs.RPCFTLog.WriteLogFile("search input json : " + searchinputjson);
					App.bAbortSearchDic[con] = false;
					Thread thread = new Thread(delegate()
					{
						this.StartSearchJsonData(searchinputjson, con, transfer);
					});
					thread.SetApartmentState(ApartmentState.STA);
					thread.Start();
				}
			}
			catch (Exception ex)
			{
				FileBrowser.cs.RPCFTLog.WriteLogFile("E @ SendSearchJsonDataToViewer : " + ex.ToString());
			}
		}
		/// <summary>
		/// Parses the request, normalises the folder to a Windows path ending in a backslash, and
		/// lowercases the pattern with every '*' removed. For example, "*.TXT" becomes ".txt",
		/// which is then matched as a substring of file names. After the search, or if parsing left
		/// the folder or pattern empty, a final "completed" message with an empty list is sent
		/// unless the search was aborted.
		/// </summary>
		private void StartSearchJsonData(string searchinputjson, int con, bool transfer)
		{
			try
			{
				SearchInput searchInput = null;
				string folderPath = string.Empty;
				string searchPattern = string.Empty;
				int index = 0;
				try
				{
					searchInput = JsonConvert.DeserializeObject<SearchInput>(searchinputjson);
				}
				catch (Exception)
				{
				}
				if (searchInput != null)
				{
					folderPath = searchInput.folderpath;
					folderPath = this.WindowsPath(folderPath);
					if (!folderPath.EndsWith("\\"))
					{
						folderPath += "\\";
					}
					searchPattern = searchInput.searchpattern;
					searchPattern = searchPattern.ToLower();
					searchPattern = searchPattern.Replace("*", "");
					index = searchInput.index;
					if (this.ListOfSearchThreadsDic.ContainsKey(con) && this.ListOfSearchThreadsDic[con] != null)
					{
						this.ListOfSearchThreadsDic[con].Clear();
					}
					this.ListOfSearchThreadsDic[con] = new List<Thread>();
				}
				if (!App.bAbortSearchDic[con] && !string.IsNullOrEmpty(folderPath) && !string.IsNullOrEmpty(searchPattern))
				{
					this.PopulateSearchForFiles(searchPattern, folderPath, index, con, transfer);
				}
				if (!App.bAbortSearchDic[con])
				{
					this.SendSearchJsonData("completed", new List<HostFileDetails>(), index, con, transfer);
					FileBrowser.cs.RPCFTLog.WriteLogFile("Search completed");
					if (this.ListOfSearchThreadsDic.ContainsKey(con))
					{
						this.ListOfSearchThreadsDic.Remove(con);
					}
				}
			}
			catch (Exception ex)
			{
				FileBrowser.cs.RPCFTLog.WriteLogFile("E @ SendSearchJsonData : " + ex.ToString());
			}
		}
		/// <summary>
		/// A folder of "\" means every fixed drive, with one thread queued per drive. Any other
		/// existing folder is scanned directly, and one thread is queued per subdirectory. Queued
		/// threads start only if no abort has arrived, and all are joined. This call therefore
		/// returns only when every branch has finished, which is what lets the caller send
		/// "completed" afterwards.
		/// </summary>
		private void PopulateSearchForFiles(string searchtext, string folderpath, int index, int con, bool transfer)
		{
			try
			{
				if (folderpath == "\\")
				{
					DriveInfo[] drives = DriveInfo.GetDrives();
					for (int i = 0; i < drives.Length; i++)
					{
						DriveInfo drive = drives[i];
						if (drive.DriveType == DriveType.Fixed)
						{
							// drive is declared inside the loop body, so each thread's delegate
							// captures its own drive and not the last one.
							Thread thread = new Thread(delegate()
							{
								this.SearchFileEnumeration(searchtext, drive.Name, index, con, transfer);
							});
							thread.SetApartmentState(ApartmentState.STA);
							this.ListOfSearchThreadsDic[con].Add(thread);
						}
					}
				}
				else if (Directory.Exists(folderpath) && !string.IsNullOrEmpty(searchtext))
				{
					this.SearchFilesAndFolderEnum(folderpath, searchtext, index, con, transfer);
				}
				if (!App.bAbortSearchDic[con])
				{
					this.ListOfSearchThreadsDic[con].ForEach(delegate(Thread x)
					{
						x.Start();
					});
					this.ListOfSearchThreadsDic[con].ForEach(delegate(Thread x)
					{
						if (x.IsAlive)
						{
							x.Join();
						}
					});
				}
				this.ListOfSearchThreadsDic[con].Clear();
			}
			catch (Exception ex)
			{
				FileBrowser.cs.RPCFTLog.WriteLogFile("E @ PopulateSearchForFiles : " + ex.ToString());
			}
		}
		/// <summary>
		/// Scans only the top level of filePath with FindFirstFileW and FindNextFile. It skips "."
		/// and "..", and queues a SearchFileEnumeration thread for each subdirectory. Files whose
		/// lowercased name contains ssearch are collected and sent as "inprogress" batches, and the
		/// find handle is closed in finally.
		/// </summary>
		private void SearchFilesAndFolderEnum(string filePath, string ssearch, int index, int con, bool transfer)
		{
			try
			{
				if (!filePath.EndsWith("\\"))
				{
					filePath += "\\";
				}
				int entryCount = 0;
				List<HostFileDetails> list = new List<HostFileDetails>();
				IntPtr invalidHandle = new IntPtr(-1);
				WIN32_FIND_DATAW findData;
				IntPtr findHandle = invalidHandle;
				try
				{
					findHandle = FindFirstFileW(filePath + "\\*", out findData);
					if (findHandle != invalidHandle)
					{
						do
						{
							if (App.bAbortSearchDic[con])
							{
								break;
							}
							entryCount++;
							if (!(findData.cFileName == ".") && !(findData.cFileName == ".."))
							{
								if ((findData.dwFileAttributes & FileAttributes.Directory) != (FileAttributes)0)
								{
									string fullpath = filePath + (filePath.EndsWith("\\") ? "" : "\\") + findData.cFileName;
									Thread thread = new Thread(delegate()
									{
										this.SearchFileEnumeration(ssearch, fullpath, index, con, transfer);
									});
									thread.SetApartmentState(ApartmentState.STA);
									this.ListOfSearchThreadsDic[con].Add(thread);
								}
								else if (findData.cFileName.ToLower().Contains(ssearch))
								{
									string fullPath = filePath + (filePath.EndsWith("\\") ? "" : "\\") + findData.cFileName;
									HostFileDetails hostFileDetails = new HostFileDetails();
									hostFileDetails.nType = 0;
									hostFileDetails.m_name = findData.cFileName;
									hostFileDetails.m_FullPath = fullPath;
									// The low size word arrives signed, so a negative value has
									// 2^32 added to read it as unsigned: -1 becomes 4294967295.
									// The high word is then scaled by 2^32, so high 1 and low 0
									// gives 4294967296 bytes.
									long fileSize = findData.nFileSizeLow;
									if (findData.nFileSizeLow < 0)
									{
										fileSize += 4294967296L;
									}
									if (findData.nFileSizeHigh > 0)
									{
										fileSize += (long)findData.nFileSizeHigh * 4294967296L;
									}
									hostFileDetails.lsize = fileSize.ToString();
									// Rebuilds the 64-bit FILETIME from its two halves, with the
									// low half cast to uint so its top bit is not sign-extended.
									// FromFileTime then converts it to local time, and the OS type
									// picks the date format.
									long lastWriteTime = findData.ftLastWriteTime.dwHighDateTime;
									lastWriteTime <<= 32;
									if (this.RPC_FT_V_OSTYPE == 6)
									{
										hostFileDetails.m_lmd = DateTime.FromFileTime(lastWriteTime + (uint)findData.ftLastWriteTime.dwLowDateTime).ToString("dd/MM/yy HH:mm:ss tt", CultureInfo.InvariantCulture);
									}
									else if (this.RPC_FT_V_OSTYPE == 7)
									{
										hostFileDetails.m_lmd = DateTime.FromFileTime(lastWriteTime + (uint)findData.ftLastWriteTime.dwLowDateTime).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
									}
									else
									{
										hostFileDetails.m_lmd = DateTime.FromFileTime(lastWriteTime + (uint)findData.ftLastWriteTime.dwLowDateTime).ToString();
									}
									list.Add(hostFileDetails);
								}
								// entryCount counts every entry, including dots and directories.
								// Once the 1000th entry is counted, the matches gathered so far
								// are sent and the list is emptied.
								if (entryCount == 1000)
								{
									if (!App.bAbortSearchDic[con])
									{
										this.SendSearchJsonData("inprogress", list, index, con, transfer);
									}
									list.Clear();
								}
							}
						}
						while (FindNextFile(findHandle, out findData));
						if (!App.bAbortSearchDic[con] && list.Count > 0)
						{
							this.SendSearchJsonData("inprogress", list, index, con, transfer);
						}
						list.Clear();
					}
				}
				finally
				{
					if (findHandle != invalidHandle)
					{
						FindClose(findHandle);
					}
				}
			}
			catch (Exception ex)
			{
				FileBrowser.cs.RPCFTLog.WriteLogFile("E @ SearchFilesAndFolderEnum : " + ex.ToString());
			}
		}
		/// <summary>
		/// Walks folderpath recursively through SearchEnumeration. Each GetNextSet call fills the
		/// list with matches for searchtext, passing 1000 as the batch limit. Each non-empty batch
		/// is sent as "inprogress", and the loop ends when a call returns 0 or the search for con
		/// is aborted.
		/// </summary>
		private void SearchFileEnumeration(string searchtext, string folderpath, int index, int con, bool transfer)
		{
			try
			{
				FileBrowser.cs.RPCFTLog.WriteLogFile("SearchFileEnumeration folder path : " + folderpath + ", searchtext : " + searchtext);
				CArchiveList cArchiveList = new CArchiveList();
				cArchiveList.add(folderpath);
				SearchEnumeration searchEnumeration = new SearchEnumeration(this.RPC_FT_V_OSTYPE);
				searchEnumeration.Init_input_list(ref cArchiveList);
				int foundCount = 0;
				List<HostFileDetails> list = new List<HostFileDetails>();
				do
				{
					if (App.bAbortSearchDic[con])
					{
						break;
					}
					foundCount = searchEnumeration.GetNextSet(ref list, searchtext, con, 1000);
					if (!App.bAbortSearchDic[con] && foundCount > 0)
					{
						this.SendSearchJsonData("inprogress", list, index, con, transfer);
					}
					list.Clear();
				}
				while (foundCount > 0);
				if (!App.bAbortSearchDic[con] && list.Count > 0)
				{
					this.SendSearchJsonData("inprogress", list, index, con, transfer);
				}
			}
			catch (Exception ex)
			{
				FileBrowser.cs.RPCFTLog.WriteLogFile("E @ SearchFileEnumeration : " + ex.ToString());
			}
		}
		/// <summary>
		/// Sends one search result message: opcode byte 79, then the SearchOutput JSON compressed
		/// by ZipStringToByteArray and written by SendJsonByteArray. The lock keeps parallel search
		/// threads from interleaving their bytes on the socket.
		/// </summary>
		private void SendSearchJsonData(string status, List<HostFileDetails> fileslist, int index, int con, bool transfer)
		{
			try
			{
				lock (this._searchLockObject)
				{
					SearchOutput searchOutput = new SearchOutput();
					searchOutput.status = status;
					searchOutput.fileslist = fileslist;
					searchOutput.index = index;
					string value = JsonConvert.SerializeObject(searchOutput);
					FileBrowser.cs.RPCFTLog.WriteLogFile("Search SerializeObject Json");
					byte[] json = this.ZipStringToByteArray(value);
					FileBrowser.cs.RPCFTLog.WriteLogFile("Search Zip Json End");
					byte[] buffer = new byte[]
					{
						79
					};
					SocketCommunication.GetInstance.Send(buffer, 1, con, transfer);
					FileBrowser.cs.RPCFTLog.WriteLogFile("Search 79 Sent");
					this.SendJsonByteArray(json, con, transfer);
					FileBrowser.cs.RPCFTLog.WriteLogFile("Search Send Json Sent : " + fileslist.Count.ToString());
					value = string.Empty;
					Array.Clear(json, 0, json.Length);
				}
			}
			catch (Exception ex)
			{
				FileBrowser.cs.RPCFTLog.WriteLogFile("E @ SendSearchJsonData : " + ex.ToString());
			}
		}
		/// <summary>
		/// Reads a length-prefixed upload request and processes it on a new thread. A zero length
		/// yields an empty string, which later fails to parse and is ignored. A negative length
		/// throws in ReceivePayload and is only logged.
		/// </summary>
		public void SendUPLOADJsonDataToViewer(int con = 0, bool transfer = false)
		{
			string fileuploadinputjson;
			try
			{
				int jsonLength = 0;
				byte[] lengthBytes = new byte[4];
				SocketCommunication.GetInstance.Receive(ref lengthBytes, 4, 0, con, transfer);
				jsonLength = BitConverter.ToInt32(lengthBytes, 0);
				byte[] jsonBytes = this.ReceivePayload(jsonLength, con, transfer);
				fileuploadinputjson = Encoding.UTF8.GetString(jsonBytes, 0, jsonLength);
				FileBrowser.cs.RPCFTLog.WriteLogFile("file upload input json : " + fileuploadinputjson);
				Thread thread = new Thread(delegate()
				{
					this.StartUploadFileJsonData(fileuploadinputjson, con, transfer);
				});
				thread.SetApartmentState(ApartmentState.STA);
				thread.Start();
			}
			catch (Exception ex)
			{
				FileBrowser.cs.RPCFTLog.WriteLogFile(con.ToString() + " -> E @ SendUPLOADJsonDataToViewer : " + ex.ToString());
			}
		}
		/// <summary>
		/// The request's index keys both the callback and the FileAccessSyncUpload object, so
		/// several uploads can run at once. A normal request with a non-empty file list, converted
		/// to Windows paths, starts an upload. A request with Abort set cancels and disposes the
		/// existing upload for that index.
		/// </summary>
		private void StartUploadFileJsonData(string fileuploadinputjson, int con, bool transfer)
		{
			try
			{
				FileUploadInput fileUploadInput = null;
				string filetransferindex = string.Empty;
				List<string> fileslist = new List<string>();
				try
				{
					fileUploadInput = JsonConvert.DeserializeObject<FileUploadInput>(fileuploadinputjson);
				}
				catch (Exception)
				{
				}
				if (fileUploadInput != null)
				{
					filetransferindex = fileUploadInput.index;
					if (!string.IsNullOrEmpty(filetransferindex))
					{
						if (!fileUploadInput.Abort)
						{
							fileslist = fileUploadInput.fileslist;
							fileslist = (from x in fileslist
							select this.WindowsPath(x)).ToList<string>();
							if (fileslist.Count > 0)
							{
								this.SyncUploadDelegateDic[filetransferindex] = new FileTransferHostUI.SyncUploadloopFunc(this.BrivedorSyncUploadloopCallBackFunc);
								this.FileAccessSyncUploadDic[filetransferindex] = new global::BranoVo.File_Access.FileAccessSyncUpload(filetransferindex, this.SyncUploadDelegateDic[filetransferindex]);
								this.FileAccessSyncUploadDic[filetransferindex].con = con;
								this.FileAccessSyncUploadDic[filetransferindex].transfer = transfer;
								this.FileAccessSyncUploadDic[filetransferindex].UploadFilesToBriveDorSync(fileslist);
							}
						}
						else
						{
							this.FileAccessSyncUploadDic[filetransferindex].CancelSyncUpload();
							this.DisposeFileAccessSyncObj(filetransferindex);
						}
					}
				}
			}
			catch (Exception ex)
			{
				FileBrowser.cs.RPCFTLog.WriteLogFile("E @ StartUploadFileJsonData : " + ex.ToString());
			}
		}
		/// <summary>
		/// Called by the upload object with progress or results. On success the object is disposed
		/// only once status is "completed", while a failure disposes it at once. Either way the
		/// data is forwarded to the viewer.
		/// </summary>
		private void BrivedorSyncUploadloopCallBackFunc(FileUploadOutput data, bool bsucess, int con, bool transfer)
		{
			try
			{
				if (data != null)
				{
					if (bsucess)
					{
						if (data.status == "completed")
						{
							this.DisposeFileAccessSyncObj(data.index);
						}
					}
					else
					{
						this.DisposeFileAccessSyncObj(data.index);
					}
					this.SendUploadJsonData(data, con, transfer);
				}
			}
			catch (Exception ex)
			{
				FileBrowser.cs.RPCFTLog.WriteLogFile("E @ StartUploadFileJsonData : " + ex.ToString());
			}
		}
		/// <summary>
		/// Removes the upload from the dictionary before disposing it, so a later request for the
		/// same index no longer finds it.
		/// </summary>
		private void DisposeFileAccessSyncObj(string index)
		{
			try
			{
				global::BranoVo.File_Access.FileAccessSyncUpload fileAccessSyncUpload = this.FileAccessSyncUploadDic[index];
				if (fileAccessSyncUpload != null)
				{
					this.FileAccessSyncUploadDic.Remove(index);
					fileAccessSyncUpload.Dispose();
				}
			}
			catch (Exception ex)
			{
				FileBrowser.cs.RPCFTLog.WriteLogFile("E @ DisposeFileAccessSyncObj : " + ex.ToString());
			}
		}
		/// <summary>
		/// Sends an upload status message: opcode byte 77, a 4-byte length, then uncompressed UTF-8
		/// JSON (unlike the zipped search results). The lock keeps the three writes of one message
		/// together when several uploads report at once.
		/// </summary>
		private void SendUploadJsonData(FileUploadOutput fileuploadjsonobj, int con, bool transfer)
		{
			try
			{
				lock (this._idrivesyncuploadLockObject)
				{
					string value = JsonConvert.SerializeObject(fileuploadjsonobj);
					FileBrowser.cs.RPCFTLog.WriteLogFile("Fileupload SerializeObject Json : " + value);
					byte[] buffer = new byte[]
					{
						77
					};
					SocketCommunication.GetInstance.Send(buffer, 1, con, transfer);
					FileBrowser.cs.RPCFTLog.WriteLogFile("Fileupload 77 Sent");
					byte[] bytes = Encoding.UTF8.GetBytes(value);
					byte[] lengthBytes = BitConverter.GetBytes(bytes.Length);
					SocketCommunication.GetInstance.Send(lengthBytes, 4, con, transfer);
					SocketCommunication.GetInstance.Send(bytes, bytes.Length, con, transfer);
					value = string.Empty;
				}
			}
			catch (Exception ex)
			{
				FileBrowser.cs.RPCFTLog.WriteLogFile("E @ SendUploadJsonData : " + ex.ToString());
			}
		}
	}
}
