// The start: runs the game on the engine stand-in with commands typed on standard input.
Host.GameHost.Run(args, System.Console.In, System.Console.Out);
