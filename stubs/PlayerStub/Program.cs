// Stand-in player (stubs/PlayerStub): the program. "PlayerStub.exe MODEL PORT [PASSWORD] [SSDPPORT]"
// starts one stand-in player (NMP, HMP, XMP or XMP2200) on 127.0.0.1:PORT, with SSDP answers on
// 127.0.0.1:SSDPPORT when that is given, and runs until Enter or Ctrl+C.
using System;
using System.Globalization;

namespace Stubs.Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port, ssdpPort = 0;
            if (args.Length < 2 || !int.TryParse(args[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out port) ||
                (args.Length > 3 && !int.TryParse(args[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out ssdpPort)))
            {
                Console.Error.WriteLine("usage: PlayerStub.exe NMP|HMP|XMP|XMP2200 PORT [PASSWORD] [SSDPPORT]");
                return 2;
            }
            using (PlayerStub player = new PlayerStub(args[0], port, args.Length > 2 ? args[2] : string.Empty))
            {
                player.Start();
                Console.WriteLine("PlayerStub {0} ({1}) on http://127.0.0.1:{2}{3}, uuid {4}, firmware {5}",
                    player.ModelName, player.Protocol, port, player.DescriptionPath, player.Uuid, player.FirmwareVersion);
                if (ssdpPort > 0)
                {
                    Console.WriteLine("SSDP answers on udp 127.0.0.1:{0}", player.StartSsdp(ssdpPort));
                }
                Console.WriteLine("Files in {0}. Enter or Ctrl+C stops it.", player.FilesFolder);
                StubConsole.WaitForStop();
            }
            return 0;
        }
    }
}
