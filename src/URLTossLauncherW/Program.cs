/*
 * Passes the first two command-line arguments to RunClass.run, and does nothing when fewer are
 * given.
 */
namespace URLTossLauncherW
{
    static class Program
    {
        static void Main(string[] args)
        {
            if (args.Length < 2)
                return;

            RunClass runClass = new RunClass();
            runClass.run(args[0], args[1]);
        }
    }
}
