/*
 * Exercises RegistrySettings.Execute end to end. Each test clears its own key under HKCU\Software,
 * runs a settings document, checks the resulting registry state through Microsoft.Win32, and
 * deletes the key again in finally. The file test covers %NAME% substitution, a lowercase hive
 * name, typed values and empty branches. The revert test covers the remove modes. The error test
 * checks that failures are traced while sibling entries still apply.
 */
namespace PrilaNo.Registry.Tests
{
  using Microsoft.Win32;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.IO;
  using System.Text;
  using Xunit;

  /// <summary>
  /// Runs on Mono's file-backed registry; each test works under its own key in HKCU\Software.
  /// </summary>
  public class RegistrySettingsTests
  {
    /// <summary>
    /// Empty variable map for documents that use no %NAME% placeholders.
    /// </summary>
    private static readonly Dictionary<string, string> NoVars = new Dictionary<string, string>();

    /// <summary>
    /// Wraps the XML text in a UTF-8 stream to exercise the stream overload rather than the
    /// file-path one; directAction true applies, false reverts.
    /// </summary>
    private static void Execute(string xml, bool directAction)
    {
      using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(xml)))
        RegistrySettings.Execute(stream, directAction, NoVars);
    }
    private static RegistryKey Open(string path)
    {
      return Registry.CurrentUser.OpenSubKey(@"Software\" + path);
    }
    /// <summary>
    /// Passing false suppresses the exception for a missing key, so the same call works before and
    /// after a test.
    /// </summary>
    private static void Clean(string name)
    {
      Registry.CurrentUser.DeleteSubKeyTree(@"Software\" + name, false);
    }

    [Fact]
    public void ApplyFromFileCreatesBranchesAndReplacesValues()
    {
      Clean("PrilaNoApply");
      // Pre-seeds Count as a string, so the run must replace it with a DWord instead of leaving
      // the old value.
      using (var old = Registry.CurrentUser.CreateSubKey(@"Software\PrilaNoApply\Inner"))
        old.SetValue("Count", "old");
      var fileName = Path.GetTempFileName();
      try
      {
        // With the vars below, %Root% becomes PrilaNoApply and %Who% becomes World, giving Text
        // the value "Hello World".
        File.WriteAllText(fileName, @"<Registry><Branch name='hkcu'><Branch name='Software'>
          <Branch name='%Root%'><Branch name='Inner'>
            <Key name='Text' value='Hello %Who%'/><Key name='Count' value='42' valuetype='int'/>
          </Branch><Branch name='Empty'/></Branch></Branch></Branch></Registry>");
        var vars = new Dictionary<string, string> { { "Root", "PrilaNoApply" }, { "Who", "World" } };
        // A file another reader holds open may only be read, as a read-only file.
        using (File.OpenRead(fileName))
          RegistrySettings.Execute(fileName, true, vars);

        using (var key = Open(@"PrilaNoApply\Inner"))
        {
          Assert.Equal("Hello World", key.GetValue("Text"));
          // valuetype='int' makes 42 come back as an int stored as DWord, not as the string "42".
          Assert.Equal(42, key.GetValue("Count"));
          Assert.Equal(RegistryValueKind.DWord, key.GetValueKind("Count"));
        }
        // A branch without keys still creates its key.
        using (var key = Open(@"PrilaNoApply\Empty"))
          Assert.NotNull(key);
      }
      finally
      {
        File.Delete(fileName);
        Clean("PrilaNoApply");
      }
    }

    [Fact]
    public void RevertFromStreamRemovesValuesAndBranchesByRemoveAttribute()
    {
      // Auto and Kept use remove='auto', Force uses 'force' and No uses 'no'; the parent
      // PrilaNoRevert has no remove attribute.
      const string xml = @"<Registry><Branch name='HKCU'><Branch name='Software'><Branch name='PrilaNoRevert'>
        <Branch name='Auto' remove='auto'><Key name='A' value='1'/></Branch>
        <Branch name='Kept' remove='auto'><Key name='B' value='2'/></Branch>
        <Branch name='Force' remove='force'><Key name='C' value='3'/></Branch>
        <Branch name='No' remove='no'><Key name='D' value='4'/></Branch>
        </Branch></Branch></Branch></Registry>";
      Clean("PrilaNoRevert");
      try
      {
        Execute(xml, true);
        // Values and subkeys added outside the document separate the auto and force modes on
        // revert.
        using (var key = Registry.CurrentUser.CreateSubKey(@"Software\PrilaNoRevert\Kept"))
          key.SetValue("Extra", "x");
        using (var key = Registry.CurrentUser.CreateSubKey(@"Software\PrilaNoRevert\Force\Sub"))
          key.SetValue("Extra", "x");

        Execute(xml, false);

        // Auto held only document values and is gone; Force is gone despite its foreign subkey;
        // Kept keeps just Extra; No keeps its key but loses D; the parent survives.
        Assert.Null(Open(@"PrilaNoRevert\Auto"));
        Assert.Null(Open(@"PrilaNoRevert\Force"));
        using (var key = Open(@"PrilaNoRevert\Kept"))
          Assert.Equal(new[] { "Extra" }, key.GetValueNames());
        using (var key = Open(@"PrilaNoRevert\No"))
          Assert.Empty(key.GetValueNames());
        using (var key = Open("PrilaNoRevert"))
          Assert.NotNull(key);
      }
      finally
      {
        Clean("PrilaNoRevert");
      }
    }

    [Fact]
    public void ErrorsAreTracedAndSiblingsStillApplied()
    {
      // HKXX is an unknown hive, the inner Branch has no name, and Bad cannot parse as int; each
      // is expected in the trace while Good still applies.
      const string xml = @"<Registry><Branch name='HKXX'><Branch name='Lost'/></Branch>
        <Branch name='HKCU' remove='force'><Branch name='Software'><Branch name='PrilaNoErrors'>
          <Branch><Key name='Lost' value='1'/></Branch>
          <Key name='Bad' value='abc' valuetype='int'/><Key name='Good' value='ok'/>
        </Branch></Branch></Branch></Registry>";
      // Trace output is captured in memory; the listener is removed in finally so later tests do
      // not write into it.
      var trace = new StringWriter();
      var listener = new TextWriterTraceListener(trace);
      Clean("PrilaNoErrors");
      Trace.Listeners.Add(listener);
      try
      {
        Execute(xml, true);
        using (var key = Open("PrilaNoErrors"))
        {
          Assert.Equal("ok", key.GetValue("Good"));
          Assert.Null(key.GetValue("Bad"));
        }
        Assert.Contains("Неизвестная ветка верхнего уровня HKXX", trace.ToString());
        Assert.Contains("Имя ветки задавать обязательно", trace.ToString());
        Assert.Contains("FormatException", trace.ToString());

        // Reverting HKCU with remove='force' cannot delete a hive, yet the values beneath it are
        // still removed.
        Execute(xml, false);
        Assert.Contains("Не могу удалить ветку реестра верхнего уровня HKCU", trace.ToString());
        using (var key = Open("PrilaNoErrors"))
          Assert.Empty(key.GetValueNames());
      }
      finally
      {
        Trace.Listeners.Remove(listener);
        Clean("PrilaNoErrors");
      }
    }
  }
}
