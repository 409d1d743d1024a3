/*
 * Applies or reverts a tree of registry branches and values described in XML. RegistrySettings
 * substitutes variables into the text, deserializes it and runs each top-level Branch. Each Branch
 * handles its child branches first and then its Key values. directAction true creates keys and
 * writes values; false removes values and deletes branches according to their remove attribute.
 * Keys are reopened through the _parent chain that Execute sets, so a parent must run before its
 * children.
 */
namespace PrilaNo.Registry
{
  using Microsoft.Win32;
  using MetaTech.Library;
  using System;
  using System.Xml.Serialization;

  [XmlRoot("Registry")]
  [ToLibrary(@"
      Вынести отдельным solution-ом на внешний vss. 
      Объединить с таким же проектом в Client-е.
      По поводу объединения поговорить с ИП.

      Заменить эту dll-ку в Sayr-е, в praktika.flash.opc.
    ")]
  public class RegistrySettings
  {
    [XmlElement("Branch")]
    public Branch[] Branches;
    /// <summary>
    /// Top-level branches get a null parent, so their names must be hive aliases.
    /// </summary>
    private void Execute(bool directAction)
    {
      if (Branches != null)
        foreach (var branch in Branches)
          branch.Execute(null, directAction);
    }
    public static void Execute(System.IO.Stream stream, bool directAction, System.Collections.Generic.Dictionary<string, string> vars)
    {
      string s;
      using (var reader = new System.IO.StreamReader(stream, System.Text.Encoding.UTF8))
        s = reader.ReadToEnd();
      // Replacement works on raw text before parsing, e.g. vars {App: Foo} turns every %App% in
      // the XML into Foo.
      foreach (string key in vars.Keys)
        s = s.Replace(string.Format("%{0}%", key), ObjectHlp2.ToString<string>(vars[key]));
      XmlSerialization2.LoadFromText<RegistrySettings>(s).Execute(directAction);
    }
    public static void Execute(string fileName, bool directAction, System.Collections.Generic.Dictionary<string, string> vars)
    {
      using (var fs = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
        Execute(fs, directAction, vars);
    }
  }
  public class Branch
  {
    /// <summary>
    /// Assigned on each Execute; null marks a top-level branch that names a hive.
    /// </summary>
    private Branch _parent;

    private const string HKLM = "HKLM";
    private const string HKCU = "HKCU";
    private const string HKCR = "HKCR";

    private const string RemoveAuto = "auto";
    private const string RemoveForce = "force";
    private const string RemoveNo = "no";

    [XmlAttribute("name")]
    public string Name;
    [XmlAttribute("remove")]
    public string Remove;

    [XmlElement("Key")]
    public Key[] Keys;
    [XmlElement("Branch")]
    public Branch[] Branches;

    /// <summary>
    /// Only subkeys are created, since a top-level hive already exists.
    /// </summary>
    private void CreateIfNotExists()
    {
      if (_parent != null)
      {
        var registryKey = _parent.GetRegistryKey();
        if (registryKey == null)
          throw new Exception("Родительский ключ не создан");

        try
        {
          if (!RegistryHlp.HasSubKey(registryKey, Name))
            registryKey.CreateSubKey(Name).Close();
        }
        finally
        {
          registryKey.Close();
        }
      }
    }
    /// <summary>
    /// With deleteIfNotEmpty false the subkey survives unless it has no subkeys and no values, e.g.
    /// 0 subkeys and 1 value keeps it; a failure reading counts is traced and skips deletion.
    /// </summary>
    private void Delete(bool deleteIfNotEmpty)
    {
      if (_parent == null)
        throw new Exception(string.Format("Не могу удалить ветку реестра верхнего уровня {0}", Name));

      var registryKey = _parent.GetRegistryKey();
      if (registryKey != null)
      {
        try
        {
          if (RegistryHlp.HasSubKey(registryKey, Name))
          {
            int count, valueCount;

            var registryKey2 = registryKey.OpenSubKey(Name);
            try
            {
              count = registryKey2.SubKeyCount;
              valueCount = registryKey2.ValueCount;
            }
            catch (Exception error)
            {
              TraceHlp2.WriteException(error);
              return;
            }
            finally
            {
              registryKey2.Close();
            }

            if (deleteIfNotEmpty || (count == 0 && valueCount == 0))
              registryKey.DeleteSubKeyTree(Name);
          }
        }
        finally
        {
          registryKey.Close();
        }
      }
    }
    /// <summary>
    /// Reverse mode clears children and values before Delete, so an auto branch can be empty when
    /// checked. Any exception, including a missing name, is traced, not rethrown, so siblings still
    /// run; a null or unknown remove value keeps the key.
    /// </summary>
    public void Execute(Branch parent, bool directAction)
    {
      _parent = parent;
      if (Name == null)
        throw new Exception("Имя ветки задавать обязательно");

      try
      {
        if (directAction)
          CreateIfNotExists();

        ExecuteBranches(directAction);
        ExecuteKeys(directAction);

        if (!directAction)
          switch (Remove)
          {
            case RemoveForce: Delete(true); break;
            case RemoveNo: break;
            case RemoveAuto: Delete(false); break;
          }
      }
      catch (Exception error)
      {
        TraceHlp2.WriteException(error);
      }
    }
    private void ExecuteBranches(bool directAction)
    {
      if (Branches != null)
        foreach (var branch in Branches)
          try
          {
            branch.Execute(this, directAction);
          }
          catch (Exception error)
          {
            TraceHlp2.WriteException(error);
          }
    }

    private void ExecuteKeys(bool directAction)
    {
      if (Keys != null)
        foreach (var key in Keys)
          try
          {
            key.Execute(this, directAction);
          }
          catch (Exception error)
          {
            TraceHlp2.WriteException(error);
          }
    }
    /// <summary>
    /// Walks down from the hive on every call, closing each intermediate handle; returns a writable
    /// key or null if any level is missing, and the caller must close it.
    /// </summary>
    public RegistryKey GetRegistryKey()
    {
      if (_parent == null)
        switch (Name.ToUpper())
        {
          case HKLM: return Registry.LocalMachine;
          case HKCU: return Registry.CurrentUser;
          case HKCR: return Registry.ClassesRoot;
          default: throw new Exception(string.Format("Неизвестная ветка верхнего уровня {0}", Name));
        }
      else
      {
        var registryKey = _parent.GetRegistryKey();
        try
        {
          if (registryKey != null && RegistryHlp.HasSubKey(registryKey, Name))
            return registryKey.OpenSubKey(Name, true);
          else
            return null;
        }
        finally
        {
          if (registryKey != null)
            registryKey.Close();
        }
      }
    }
  }
}
