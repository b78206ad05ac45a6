/*
 * Picks a checker demo by its first argument, ignoring case, and passes it the host and any
 * further arguments. With fewer than two arguments or an unknown name, it prints a message and
 * returns 1; otherwise it returns 0.
 */
using System;
using System.Linq;

static partial class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.WriteLine("usage: example docker|smo|hyperv|vmware|azure <host> [options]");
            return 1;
        }
        var rest = args.Skip(2).ToArray();
        switch (args[0].ToLowerInvariant())
        {
            case "azure": Azure(args[1], rest); break;
            case "smo": Smo(args[1], rest); break;
            case "hyperv": HyperV(args[1], rest); break;
            case "docker": Docker(args[1], rest); break;
            case "vmware": VMware(args[1], rest); break;
            default:
                Console.WriteLine("Unknown checker " + args[0]);
                return 1;
        }
        return 0;
    }
}
