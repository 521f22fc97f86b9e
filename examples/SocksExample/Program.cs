// Connects to a host through a SOCKS proxy and prints the first line the host sends.
// Usage: SocksExample 4|4a|5 PROXY-HOST PROXY-PORT TARGET-HOST TARGET-PORT [USER [PASSWORD]]
using System.Text;
using Socks;

if (args.Length < 5 || args[0] is not ("4" or "4a" or "5"))
{
    Console.WriteLine("usage: SocksExample 4|4a|5 PROXY-HOST PROXY-PORT TARGET-HOST TARGET-PORT [USER [PASSWORD]]");
    return 2;
}

string host = args[1];
int port = int.Parse(args[2]);
string user = args.Length > 5 ? args[5] : "anonymous";
using ISocks socks = args[0] switch
{
    "4" => new Socks4(host, port, user),
    "4a" => new Socks4a(host, port, user),
    _ => new Socks5(host, port, user, args.Length > 6 ? args[6] : "anonymous")
};
socks.Log += (s, e) => Console.WriteLine($"  [{e.Type}] {e.Message}");

using var socket = socks.Connect(args[3], int.Parse(args[4]));
if (socket is null)
{
    Console.WriteLine("connect failed");
    return 1;
}

var line = new List<byte>();
var buffer = new byte[1];
while (socket.Receive(buffer) == 1 && buffer[0] != '\n')
{
    line.Add(buffer[0]);
}
Console.WriteLine(Encoding.UTF8.GetString(line.ToArray()).TrimEnd('\r'));
return 0;
