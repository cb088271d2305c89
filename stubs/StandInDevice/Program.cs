// Stand-in for the phone, tablet or desktop device: starts the app on the idiom given as the one
// argument (Phone, Tablet or Desktop) and reads the user's commands from standard input.
using System;

namespace StandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var device = new StandInDevice(Console.Out);
            device.Start(args.Length > 0 ? args[0] : "Phone");
            device.Show();
            string line;
            while ((line = Console.ReadLine()) != null && device.Run(line))
                device.Show();
        }
    }
}
