/*
 * Writes or removes one named value under the key its parent branch opens, closing that key
 * afterwards.
 */
namespace PrilaNo.Registry
{
  using Microsoft.Win32;
  using System;
  using System.Xml.Serialization;

  public class Key
  {
    [XmlAttribute("name")]
    public string Name;
    [XmlAttribute("value")]
    public string Value;
    [XmlAttribute("valuetype")]
    public string ValueType;

    public void Execute(Branch parent, bool directAction)
    {
      var registryKey = parent.GetRegistryKey();
      if (registryKey == null)
      {
        if (directAction)
          throw new Exception("Не могу получить родительский ключ для создания значения");
      }
      else
        try
        {
          // Deleting any existing value first lets reverse mode remove it and direct mode replace
          // it.
          if (Array.IndexOf(registryKey.GetValueNames(), Name) >= 0)
            registryKey.DeleteValue(Name);
          if (directAction)
          {
            object result = Value;
            // "42" becomes integer 42; non-numeric text throws, and the calling branch traces it.
            if (ValueType == "int")
              result = Convert.ToInt32(result);
            registryKey.SetValue(Name, result);
          }
        }
        finally
        {
          registryKey.Close();
        }
    }
  }
}
