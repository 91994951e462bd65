using System;
using System.Collections.Generic;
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
            return Play(args, commands);
        }

        /// <summary>Runs the host with commands and, in between (at a frame boundary), code (Actions) on the running game.</summary>
        public static string Play(string[] args, params object[] steps)
        {
            StringWriter output = new StringWriter();
            Host.GameHost.Run(args, new Script(steps), output);
            return output.ToString();
        }

        /// <summary>A step that seeds the random numbers, so that runs typed alike draw alike.</summary>
        public static Action Seed(int seed) { return () => UnityEngine.Random.InitState(seed); }

        sealed class Script : TextReader
        {
            readonly Queue<object> steps = new Queue<object>();
            public Script(object[] items)
            {
                foreach (object o in items)
                    if (o is string s) foreach (string c in s.Split("; ")) steps.Enqueue(c);
                    else steps.Enqueue(o);
            }
            public override string ReadLine()
            {
                while (steps.Count > 0)
                {
                    object o = steps.Dequeue();
                    if (o is Action a) a(); else return (string)o;
                }
                return null;
            }
        }
    }
}
