// Stand-in for the main program MobilePickerTools.exe, a host that this project does not hold,
// so that Clear and UpdateTool have something to restart. It appends its command line to
// started.txt beside itself and prints it, nothing more.
using System;
using System.IO;

namespace MobilePickerTools
{
    class Program
    {
        static void Main(string[] args)
        {
            string line = string.Join(" ", args);
            File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "started.txt"), line + Environment.NewLine);
            Console.WriteLine("MobilePickerTools " + line);
        }
    }
}
