using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Runs the host in-process with typed commands, as a user does, and returns what it printed.</summary>
    static class HostRun
    {
        public static string Run(string commands, params string[] args)
        {
            StringWriter output = new StringWriter();
            Host.GameHost.Run(args, new StringReader(commands.Replace("; ", "\n")), output);
            return output.ToString();
        }
    }
}
