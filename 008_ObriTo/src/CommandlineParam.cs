/*
 * Holds settings as raw strings, one property per option. The options cover identity (ID,
 * deployment, group, computer name, personal key), session and display behaviour, auto-update, and
 * a local proxy's address and credentials. Nothing here parses or checks the values, so even
 * options that read as on/off switches stay as text for callers to interpret.
 */
using System.Security.Cryptography;
using ObriTo.Common;

namespace ObriTo
{
  public class CommandlineParam
  {
    public string ID { get; set; }
    public string DeployementID { get; set; }
    public string Groupname { get; set; }
    public string HideTray { get; set; }
    public string ConnectPermission { get; set; }
    public string Show_Confirm { get; set; }
    public string Remove_Wallpaper { get; set; }
    public string Disable_Aero_Theme { get; set; }
    public string Hardware_Acceleration { get; set; }
    public string Connect_To_Active_Session { get; set; }
    public string Allow_Windows_Login { get; set; }
    public string Show_Access_Viewer_Name { get; set; }
    public string Enable_Disable_Printer { get; set; }
    public string Computername { get; set; }
    public string Show_Who_Is_Accessing { get; set; }
    public string AutoUpdate { get; set; }
    public string PersonalKey { get; set; }
    public string Disable_Font { get; set; }
    public string Disable_Sleep_Mode { get; set; }
    public string Lock_On_Session_End { get; set; }
    /// <summary>
    /// The four Local_proxy_ properties together describe one proxy, and the port is kept as text
    /// rather than a number.
    /// </summary>
    public string Local_proxy_ip { get; set; }
    public string Local_proxy_port { get; set; }
    public string Local_proxy_username { get; set; }
    public string Local_proxy_password { get; set; }

  }
}
