// Lists a remote directory, uploads a file into it and downloads it back.
// Usage: FtpExample HOST PORT USER PASSWORD [REMOTE-DIRECTORY]
using FtpCtrl;
using FtpCtrl.IO;

if (args.Length < 4)
{
    Console.WriteLine("usage: FtpExample HOST PORT USER PASSWORD [REMOTE-DIRECTORY]");
    return 2;
}

var client = FtpManager.Register(args[0]);
client.Host = args[0];
client.Port = int.Parse(args[1]);
client.SetCredentials(args[2], args[3]);
client.Log += (s, e) => Console.WriteLine($"  [{e.Type}] {e.Message}");
if (!client.Connect())
{
    Console.WriteLine("connect failed");
    return 1;
}

string dir = args.Length > 4 ? args[4] : client.WorkingDirectory;
Console.WriteLine($"listing {dir}:");
foreach (var item in client.IO.DirectoryInfo(dir).GetFileSystemInfos())
{
    Console.WriteLine($"  {item.Type,-4} {item.Name}");
}

var local = new FileInfo(Path.GetTempFileName());
File.WriteAllText(local.FullName, $"uploaded by FtpExample at {DateTime.Now:O}\n");
string remote = UPath.Combine(dir, "ftpexample.txt");
Console.WriteLine($"upload {local.FullName} -> {remote}: {client.IO.FileInfo(remote).PushFrom(local)}");

var back = new FileInfo(local.FullName + ".back");
Console.WriteLine($"download {remote} -> {back.FullName}: {client.IO.FileInfo(remote).PullTo(back)}");
Console.WriteLine($"content: {File.ReadAllText(back.FullName).Trim()}");

client.Disconnect();
FtpManager.Remove(client.ID);
return 0;
