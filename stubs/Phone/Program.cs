// Stand-in for the phone's launcher: starts the app and feeds it the lines of standard input (a
// person typing, or a script piped in); everything the phone shows goes to standard output.
using System;

namespace Phone
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.OutputEncoding = System.Text.Encoding.UTF8;
            var phone = PhoneRunner.Start(echo: Console.Out);
            string line;
            while (!phone.IsOff && (line = Console.ReadLine()) != null) {
                if (line.Trim().Length == 0 && !phone.DialogOpen) continue;
                if (line.TrimStart().StartsWith("#") && !phone.DialogOpen) continue;
                phone.Send(line);
                if (line.Trim() == "quit" && phone.IsOff) break;
            }
            return 0;
        }
    }
}
