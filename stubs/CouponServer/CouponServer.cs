// Stand-in for the game's coupon server: answers CouponValidator's POST to /coupon/oss.php from coupons.txt.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

static class CouponServer
{
    /// The game's code for each reward kind, sent shifted as CouponValidator.CheckResponse reads it.
    static readonly Dictionary<string, string> kinds = new Dictionary<string, string>
    {
        { "Crystal", "clavk" }, { "Coin", "ozkfm" }, { "Energy", "nxfpt" }
    };
    static Dictionary<string, string[]> coupons;

    /// Usage: CouponServer PORT. Stops when stdin closes.
    static int Main(string[] args)
    {
        coupons = File.ReadLines(Path.Combine(AppContext.BaseDirectory, "coupons.txt"))
            .Select(l => l.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
            .Where(f => f.Length == 3 && f[0][0] != '#').ToDictionary(f => f[0]);
        var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
        listener.Start();
        Console.WriteLine("listening on 127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
        Task.Run(async () => { while (true) { var client = await listener.AcceptTcpClientAsync(); _ = Task.Run(() => Serve(client)); } });
        while (Console.In.ReadLine() != null) { }
        listener.Stop();
        return 0;
    }

    /// One request per connection; a proxy request names the absolute URL, so any host is served.
    static void Serve(TcpClient client)
    {
        using (client)
        {
            var stream = client.GetStream();
            var reader = new StreamReader(stream, Encoding.ASCII);
            string target = reader.ReadLine()?.Split(' ')[1];
            int length = 0;
            for (string line; !string.IsNullOrEmpty(line = reader.ReadLine());)
                if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)) length = int.Parse(line.Substring(15));
            var body = new char[length];
            reader.ReadBlock(body, 0, length);
            string code = new string(body).Split('&').Select(p => p.Split('=', 2))
                .Where(p => p[0] == "coupon" && p.Length == 2).Select(p => WebUtility.UrlDecode(p[1])).FirstOrDefault();
            bool found = target != null && new Uri(new Uri("http://localhost"), target).AbsolutePath == "/coupon/oss.php";
            byte[] reply = Encoding.ASCII.GetBytes(found ? Reply(code) : "");
            stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 " + (found ? "200 OK" : "404 Not Found") +
                "\r\nContent-Type: text/plain\r\nContent-Length: " + reply.Length + "\r\nConnection: close\r\n\r\n"));
            stream.Write(reply);
        }
    }

    /// "-1" for a code not in the table; else a two-digit shift, the kind's code shifted by it, then the count.
    static string Reply(string code)
    {
        if (code == null || !coupons.TryGetValue(code, out string[] coupon)) return "-1";
        int shift = Random.Shared.Next(100);
        return shift.ToString("00") + new string(kinds[coupon[1]].Select(c => (char)('a' + (c - 'a' + shift) % 26)).ToArray()) + coupon[2];
    }
}
