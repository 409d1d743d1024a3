/*
 * Applies or reverts the settings file named by the first argument, depending on whether the
 * second is "install", and traces progress to the console.
 */
namespace PrilaNo.Registry.Example
{
  using System.Collections.Generic;
  using System.Diagnostics;

  /// <summary>
  /// Usage: Example.exe SETTINGS.xml install|uninstall [NAME=VALUE ...]
  /// </summary>
  public static class Program
  {
    public static void Main(string[] args)
    {
      var vars = new Dictionary<string, string>();
      for (int i = 2; i < args.Length; i++)
      {
        // Splits at the first '=', so a value may itself contain '='; a repeated name keeps its
        // last value.
        int pos = args[i].IndexOf('=');
        vars[args[i].Substring(0, pos)] = args[i].Substring(pos + 1);
      }
      Trace.Listeners.Add(new ConsoleTraceListener());
      RegistrySettings.Execute(args[0], args[1] == "install", vars);
    }
  }
}
