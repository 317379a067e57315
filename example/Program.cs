/*
 * Command-line example that prints the account's credit, sends one message through SMSLibrary,
 * prints the returned status and then prints the credit again, so any change in credit from the
 * send shows between the two lines.
 */
using System;
using System.Web.Services.Protocols;

namespace ValleLix.Example {
    public class Program {
        public static void Main(string[] args) {
            if (args.Length < 4) {
                Console.Error.WriteLine("usage: Example.exe UserName Password Recipient Text [Sender [scheduled [validity]]]");
                Environment.Exit(2);
            }
            SMSLibrary locLibrary = new SMSLibrary();
            try {
                Console.WriteLine("Credit: " + locLibrary.SMSCredit(args[0], args[1]));
                // Sender, scheduled and validity are optional and go in as null when absent; five
                // arguments, for example, pass a sender and two nulls.
                double locStatus = locLibrary.SendSMS(args[0], args[1], args[2], args[3],
                    args.Length > 4 ? args[4] : null, args.Length > 5 ? args[5] : null, args.Length > 6 ? args[6] : null);
                Console.WriteLine("Status: " + locStatus);
                Console.WriteLine("Credit: " + locLibrary.SMSCredit(args[0], args[1]));
            } catch (SoapException e) {
                Console.Error.WriteLine("Gateway fault: " + e.Message);
                // Exit code 1 marks a gateway fault, apart from 2 for wrong usage.
                Environment.Exit(1);
            }
        }
    }
}
