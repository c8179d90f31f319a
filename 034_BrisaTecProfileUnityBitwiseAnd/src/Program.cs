/*
 * Checks whether every bit set in a second integer is also set in the first, and returns the
 * answer as the process exit code. Main routes the arguments: none or a help token prints usage, a
 * lone "test" runs built-in checks, and exactly two go to BitwiseAnd.
 */
using System;

namespace BrisaTec.ProfileUnity.BitwiseAnd
{
    internal class Program
    {
        private static int Main(string[] args)
        {
            // Help tokens are compared case-insensitively against args[0] only, so any later
            // arguments are ignored.
            if (args == null || args.Length == 0)
                Help();
            else if (args[0].ToLowerInvariant() == "/h" ||
                     args[0].ToLowerInvariant() == "/help" || args[0].ToLowerInvariant() == "/?" ||
                     args[0].ToLowerInvariant() == "-h" ||
                     args[0].ToLowerInvariant() == "-help" || args[0].ToLowerInvariant() == "-?" ||
                     args[0].ToLowerInvariant() == "help" ||
                     args[0].ToLowerInvariant() == "h" || args[0].ToLowerInvariant() == "?")
                Help();
            else if (args.Length == 1 && args[0].ToLowerInvariant() == "test")
                Test();
            else if (args.Length == 2) return BitwiseAnd(args[0], args[1]);
            // Zero follows help, the test run and any other argument count, the same value a
            // failed bit match gives.
            return 0;
        }

        private static void Help()
        {
            Console.WriteLine("bitwise-and performs a bitwise & operation on two input values");
            Console.WriteLine("");
            Console.WriteLine("example:");
            Console.WriteLine("bitwise-and 48 16");
            Console.WriteLine("   returns 1");
            Console.WriteLine("bitwise-and test");
            Console.WriteLine("   outputs some test results");
            Console.WriteLine("bitwise-and help");
            Console.WriteLine("   displays this message");
        }

        /// <summary>
        /// Both strings are parsed as 64-bit integers, so Convert.ToInt64 throws on non-numeric or
        /// out-of-range text. The result is 1 when arg1 &amp; arg2 equals arg2: 12 and 4 give 1100
        /// &amp; 0100 = 0100, so 1; 12 and 11 give 1000, not 1011, so 0. A second argument of 0
        /// always gives 1.
        /// </summary>
        private static int BitwiseAnd(string arg1, string arg2)
        {
            var arg1Orig = Convert.ToInt64(arg1);
            var arg2Orig = Convert.ToInt64(arg2);
            if ((arg1Orig & arg2Orig) != arg2Orig)
                return 0;
            return 1;
        }

        /// <summary>
        /// A check prints "TEST FAILED" only when it misses, so a clean run prints nothing.
        /// </summary>
        private static void Test()
        {
            if (BitwiseAnd("1", "1") != 1)
                Console.WriteLine("TEST FAILED");
            if (BitwiseAnd("8", "1") != 0)
                Console.WriteLine("TEST FAILED");
            if (BitwiseAnd("8", "8") != 1)
                Console.WriteLine("TEST FAILED");

            if (BitwiseAnd(Convert.ToString(12), "1") != 0)
                Console.WriteLine("TEST FAILED");
            if (BitwiseAnd(Convert.ToString(12), "4") != 1)
                Console.WriteLine("TEST FAILED");
            if (BitwiseAnd(Convert.ToString(12), "8") != 1)
                Console.WriteLine("TEST FAILED");
            if (BitwiseAnd(Convert.ToString(12), "11") != 0)
                Console.WriteLine("TEST FAILED");
            if (BitwiseAnd(Convert.ToString(12), "12") != 1)
                Console.WriteLine("TEST FAILED");

            if (BitwiseAnd(Convert.ToString(262145), "1") != 1)
                Console.WriteLine("TEST FAILED");
            if (BitwiseAnd(Convert.ToString(262145), "2") != 0)
                Console.WriteLine("TEST FAILED");
            if (BitwiseAnd(Convert.ToString(262145), "262144") != 1)
                Console.WriteLine("TEST FAILED");

            // 12884901888 is 3 × 2^32, with only bits 32 and 33 set, so these cases use values
            // beyond the 32-bit range.
            if (BitwiseAnd(Convert.ToString(12884901888), "1") != 0)
                Console.WriteLine("TEST FAILED");
            if (BitwiseAnd(Convert.ToString(12884901888), "4294967296") != 1)
                Console.WriteLine("TEST FAILED");
            if (BitwiseAnd(Convert.ToString(12884901888), "4294967296") != 1)
                Console.WriteLine("TEST FAILED");
        }
    }
}
