using System;
using System.Threading;

namespace CloudStandIn
{
    public static class Program
    {
        /// <summary>Usage: CloudStandIn &lt;port&gt; &lt;data folder&gt;. Runs until it is stopped.</summary>
        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("Usage: CloudStandIn <port> <data folder>");
                Environment.Exit(2);
            }
            using (new CloudServer(int.Parse(args[0]), args[1]))
            {
                Console.WriteLine("Cloud stand-in listening on http://127.0.0.1:" + args[0] + "/ with data in " + args[1]);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
