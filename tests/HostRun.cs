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
            return Run(new StringReader(commands.Replace("; ", "\n")), args);
        }

        /// <summary>As Run, with the random numbers seeded once the start is made, so that runs typed alike draw alike.</summary>
        public static string RunSeeded(int seed, string commands, params string[] args)
        {
            return Run(new SeedingReader(seed, commands.Replace("; ", "\n")), args);
        }

        static string Run(TextReader input, string[] args)
        {
            StringWriter output = new StringWriter();
            Host.GameHost.Run(args, input, output);
            return output.ToString();
        }

        sealed class SeedingReader : StringReader
        {
            int? seed;
            public SeedingReader(int seed, string text) : base(text) { this.seed = seed; }
            public override string ReadLine()
            {
                if (seed != null) UnityEngine.Random.InitState(seed.Value);
                seed = null;
                return base.ReadLine();
            }
        }
    }
}
