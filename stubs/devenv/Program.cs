// Stand-in for the IDE's devenv.exe, which cannot run here. SampleBrowser starts it to open a
// sample's project; it only reports what it was asked to open: "devenv: open <project path>" on
// standard output and appended to devenv-stub.log in the temp folder ($TMPDIR or /tmp).
using System;
using System.IO;

static class Program
{
    static void Main(string[] args)
    {
        string line = "devenv: open " + string.Join(" ", args);
        Console.WriteLine(line);
        File.AppendAllText(Path.Combine(Path.GetTempPath(), "devenv-stub.log"), line + Environment.NewLine);
    }
}
