// Stand-in update server (stubs/UpdateServer): the program. "UpdateServer.exe FOLDER PORT" serves the
// files of FOLDER (the update document, e.g. update.xml, and the update file, e.g. update.msi) on
// http://127.0.0.1:PORT/ and runs until Enter or Ctrl+C.
using System;
using System.Globalization;
using Stubs.Player;

namespace Stubs.Update
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 2 || !int.TryParse(args[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out port))
            {
                Console.Error.WriteLine("usage: UpdateServer.exe FOLDER PORT");
                return 2;
            }
            using (UpdateServer server = new UpdateServer(args[0], port))
            {
                server.Start();
                Console.WriteLine("UpdateServer on http://127.0.0.1:{0}/ serves {1}. Enter or Ctrl+C stops it.", port, server.Folder);
                StubConsole.WaitForStop();
            }
            return 0;
        }
    }
}
