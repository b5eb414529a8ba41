/*
 * Names TLS 1.0, 1.1 and 1.2 by their SslProtocols flag values so they can be cast into that enum.
 */
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Principal;
using WebSocketSharp.Net;
using WebSocketSharp;
using Newtonsoft.Json;
using System.ServiceProcess;
using System.Windows;
using Microsoft.Win32;
using System.Web;
using System.Security;
using Amazon;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Util;
using Amazon.Runtime;

namespace WebSocketClient
{
    internal enum SslProtocolsHack
    {
        /// <summary>
        /// The three values share no bits, so members can be OR-ed together.
        /// </summary>
        Tls  = 192,
        Tls11 = 768,
        Tls12 = 3072
    }
}
