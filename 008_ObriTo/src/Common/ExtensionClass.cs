using System;
using System.Security.Cryptography;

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
  }
}
