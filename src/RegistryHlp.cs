/*
 * Checks whether a subkey exists by opening it read-only and closing it at once.
 */
namespace PrilaNo.Registry
{
  using Microsoft.Win32;

  internal class RegistryHlp
  {
    public static bool HasSubKey(RegistryKey key, string subKeyName)
    {
      var key2 = key.OpenSubKey(subKeyName);
      if (key2 == null)
        return false;
      else
      {
        key2.Close();
        return true;
      }
    }
  }
}
