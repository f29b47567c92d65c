using System;
using IxraBex;

namespace IxraBexExample
{
    /// <summary>
    /// Does the COM caller's part: RegisterMe with URL, Account, OneBillPlus, Email, Product,
    /// ImportTypes, Version, DefaultView, ContactName, LastName, ContactNumber, Company and Position
    /// from the command line, every step logged to IxraBex.log; prints the answer.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            string[] details = new string[13];
            Array.Copy(args, details, Math.Min(args.Length, details.Length));
            var register = new Register { ErrorFile = "IxraBex.log", FullLogging = true };
            int answer = register.RegisterMe(details[0], details[1], details[2], details[3], details[4], details[5], details[6],
                details[7], details[8], details[9], details[10], details[11], details[12]);
            Console.WriteLine("RegisterMe answered " + answer);
        }
    }
}
