using System;
using System.Security.Cryptography;
using System.Windows;

namespace ObriTo.Common
{
  public static class ExtensionClass
  {
    /// <summary>
    /// Null source gives false, because the lifted comparison of null with 0 is false.
    /// </summary>
    public static bool ContainsWithIgnoreCase(this string source, string toCheck, StringComparison comp = StringComparison.OrdinalIgnoreCase)
    {
      return source?.IndexOf(toCheck, comp) >= 0;
    }

    /// <summary>
    /// Ends a modal window with the result; a modeless one just closes.
    /// </summary>
    public static void Finish(this Window window, bool result)
    {
      try
      {
        window.DialogResult = result;
      }
      catch (InvalidOperationException)
      {
        window.Close();
      }
    }
  }
}
