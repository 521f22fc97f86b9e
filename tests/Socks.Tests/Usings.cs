global using System.Net;
global using System.Net.Sockets;
global using System.Text;
global using Xunit;
