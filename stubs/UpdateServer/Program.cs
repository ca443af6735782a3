// Stand-in update server (stubs/UpdateServer): the program. "UpdateServer.exe FOLDER PORT" serves the
// files of FOLDER (the update document, e.g. update.xml, and the update file, e.g. update.msi) on
// http://127.0.0.1:PORT/ and runs until Enter or Ctrl+C.
using System;
using System.Globalization;
using System.Threading;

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
            ManualResetEvent stop = new ManualResetEvent(false);
            using (UpdateServer server = new UpdateServer(args[0], port))
            {
                server.Start();
                Console.WriteLine("UpdateServer on http://127.0.0.1:{0}/ serves {1}. Enter or Ctrl+C stops it.", port, server.Folder);
                Console.CancelKeyPress += delegate (object sender, ConsoleCancelEventArgs e)
                {
                    e.Cancel = true;
                    stop.Set();
                };
                Thread input = new Thread(delegate ()
                {
                    // stdin at its end (e.g. started in the background) does not stop the server.
                    if (Console.ReadLine() != null)
                    {
                        stop.Set();
                    }
                });
                input.IsBackground = true;
                input.Start();
                stop.WaitOne();
            }
            return 0;
        }
    }
}
