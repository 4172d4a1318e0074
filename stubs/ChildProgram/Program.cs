// Stand-in for the programs the launcher starts from its folder: the standalone tool
// (LicenseManagerMain.exe), the network tool (LicenseManagerNetMain.exe) and the driver installer
// (Driver/haspdinst.exe). Each launch appends its own file name and arguments to launches.txt in
// the current folder, then exits with the number on the first line of exitcodes.txt there,
// removing that line; 0 when there is none.
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace ChildProgram
{
  internal static class Program
  {
    private static int Main(string[] args)
    {
      string name = Path.GetFileName(Assembly.GetEntryAssembly().Location);
      File.AppendAllText("launches.txt", string.Join(" ", new[] { name }.Concat(args)) + Environment.NewLine);
      if (!File.Exists("exitcodes.txt"))
      {
        return 0;
      }
      string[] lines = File.ReadAllLines("exitcodes.txt");
      if (lines.Length == 0)
      {
        return 0;
      }
      File.WriteAllLines("exitcodes.txt", lines.Skip(1));
      return int.Parse(lines[0]);
    }
  }
}
