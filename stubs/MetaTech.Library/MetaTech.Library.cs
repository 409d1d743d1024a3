// Stand-in for the maker's helper library MetaTech.Library, which no package registry serves:
// only the members that PrilaNo.Registry calls, written from their callers.
namespace MetaTech.Library
{
  using System;
  using System.Diagnostics;
  using System.IO;
  using System.Xml.Serialization;

  public class ToLibraryAttribute : Attribute
  {
    public readonly string Text;

    public ToLibraryAttribute(string text)
    {
      Text = text;
    }
  }
  public static class ObjectHlp2
  {
    public static string ToString<T>(T value)
    {
      return value == null ? null : value.ToString();
    }
  }
  public static class XmlSerialization2
  {
    public static T LoadFromText<T>(string text)
    {
      using (var reader = new StringReader(text))
        return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
    }
  }
  public static class TraceHlp2
  {
    public static void WriteException(Exception error)
    {
      Trace.WriteLine(error.ToString());
    }
  }
}
