/*
 * Writes every message to standard output as one line tagged with a prefix: "PI:" for progress,
 * "FE:" for fatal errors, "I:" for information, "ST:" for steps and "RT:" for return values.
 * String arrays are written as an "SA:[" line, one line per element and a closing "]".
 */
using System;

namespace GenericUnits.Utils
{
    public class OutputFormatter
    {
        /// <summary>
        /// Progress is printed as a decimal number after the message, so ("Project Opened", 10)
        /// writes "PI:Project Opened:10", and a null message with the default writes "PI::255".
        /// </summary>
        public static void OutputProgressIndication(String message = null, Byte progress = 0xFF)
        {
            Console.WriteLine("PI:" + (message == null ? "" : message) + ":" + progress);
        }
        public static void OutputFatalError(String message)
        {
            Console.WriteLine("FE:" + message);
        }
        public static void OutputInformation(String message)
        {
            Console.WriteLine("I:" + message);
        }
        /// <summary>
        /// Splitting on '\n' gives each line of the exception text its own "I:" prefix.
        /// </summary>
        public static void OutputException(Exception e)
        {
            foreach (var el in e.ToString().Split('\n'))
            {
                OutputInformation(el);
            }
        }
        public static void OutputStringArray(String[] ar)
        {
            Console.WriteLine("SA:[");
            foreach (var el in ar)
            {
                Console.WriteLine(el);
            }
            Console.WriteLine("]");
        }
        /// <summary>
        /// String arrays use the bracketed block form, and any other value is written through
        /// ToString after "RT:".
        /// </summary>
        public static void OutputMethodReturn(object ret)
        {
            if (ret is String[])
            {
                OutputStringArray((String[])ret);
            }
            else
            {
                Console.WriteLine("RT:" + ret.ToString());
            }
        }
        public static void OutputLowlevelStep(string stepMessage)
        {
            Console.WriteLine("ST:" + stepMessage);
        }
    }
}
