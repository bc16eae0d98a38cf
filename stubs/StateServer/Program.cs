// Stand-in for the game's remote state and friends services: runs StateServer until stopped.
// StateServer --port N [--user NAME] [--data FILE] [--game ID=KEY]...
using System;
using System.Threading;

namespace StandIn {
  public static class Program {
    public static int Main(string[] args) {
      StateServer server = new StateServer();
      int port = -1;
      for (int i = 0; i + 1 < args.Length; i += 2) {
        switch (args[i]) {
          case "--port": port = int.Parse(args[i + 1]); break;
          case "--user": server.User = args[i + 1]; break;
          case "--data": server.Load(args[i + 1]); break;
          case "--game": server.AddGame(args[i + 1].Split('=')[0], args[i + 1].Substring(args[i + 1].IndexOf('=') + 1)); break;
          default: port = -1; i = args.Length; break;
        }
      }
      if (port < 0 || args.Length % 2 != 0) {
        Console.Error.WriteLine("usage: StateServer --port N [--user NAME] [--data FILE] [--game ID=KEY]...");
        return 2;
      }
      ManualResetEvent stop = new ManualResetEvent(false);
      Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
      AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
      server.Start(port);
      Console.WriteLine("StateServer listening on http://127.0.0.1:" + server.Port + "/ (user: " + (server.User ?? "none") + ")");
      stop.WaitOne();
      server.Stop();
      return 0;
    }
  }
}
