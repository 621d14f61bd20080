// Example host: does the host program's part, which loads the wrapper over COM, through IMyManagedInterface.
using System;
using RegWrapperP;

class Host
{
    static int Main(string[] args)
    {
        // "--show" counts only as the first of exactly six arguments, and the others shift by one.
        // For example, "--show 7 2.1 PC1 Jo KEY" gives o = 1 and CHALLENGE = "7". Six arguments
        // without "--show" fail the length check and print the usage.
        bool show = args.Length == 6 && args[0] == "--show";
        if (args.Length != (show ? 6 : 5))
        {
            Console.WriteLine("usage: Host.exe [--show] CHALLENGE VERSION MACHINE USER KEY");
            return 1;
        }
        int o = show ? 1 : 0;
        IMyManagedInterface w = new Wrapper();
        w.Start(show);
        Console.WriteLine("FirstTime: " + w.FirstTime());
        Console.WriteLine("IsRegistered: " + w.IsRegistered());
        Console.WriteLine("RegisteredUser: " + w.RegisteredUser());
        Console.WriteLine("IsExpired: " + w.IsExpired());
        Console.WriteLine("RegistrationStatusText: " + w.RegistrationStatusText());
        // A CHALLENGE that is not a whole number makes long.Parse throw, and the program ends
        // before End is called.
        Console.WriteLine("Confirm(" + args[o] + "): " + w.Confirm(long.Parse(args[o])));
        w.SetRegisteredVersion(args[o + 1]);
        Console.WriteLine("GetRegisteredVersion: " + w.GetRegisteredVersion());
        // VERSION (args[o + 1]) goes both to SetRegisteredVersion above and to SetIt as its last
        // argument.
        Console.WriteLine("SetIt: " + w.SetIt(args[o + 2], args[o + 3], args[o + 4], args[o + 1]));
        if (show) w.Show();
        w.End();
        return 0;
    }
}
