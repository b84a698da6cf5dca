/*
 * Stand-in for the phone itself, as a console program: the data folder given on the command line
 * is the phone's, one command a line comes in on standard input, and each prints what it did.
 */
using System;

namespace PhoneHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: PhoneHost DATA_FOLDER");
                return 2;
            }
            var phone = new Phone(args[0], Console.Out);
            phone.Run("launch");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length > 0)
                {
                    Console.WriteLine("> " + line.Trim());
                    phone.Run(line.Trim());
                }
            }
            return 0;
        }
    }
}
