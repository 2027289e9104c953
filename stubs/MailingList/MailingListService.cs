// Stand-in for the studio's mailing-list web service (subscribe_service.php). It listens on 127.0.0.1 and
// takes the request as a web proxy receives it (the game is pointed at it with http_proxy): the posted
// form's password, email and list_ids; it keeps the subscribed addresses and answers in plain text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

public class MailingListService
{
	readonly HashSet<string> subscribed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
	TcpListener listener;

	public IReadOnlyCollection<string> Subscribed
	{
		get { lock (subscribed) return new List<string>(subscribed); }
	}

	/// <summary>Starts listening on 127.0.0.1 (port 0 takes a free one) and returns the port.</summary>
	public int Start(int port)
	{
		listener = new TcpListener(IPAddress.Loopback, port);
		listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
		listener.Start();
		TcpListener current = listener;
		Task.Run(async () =>
		{
			while (true)
			{
				TcpClient client;
				try { client = await current.AcceptTcpClientAsync(); }
				catch (Exception) { return; }
				_ = Task.Run(() => Serve(client));
			}
		});
		return ((IPEndPoint)listener.LocalEndpoint).Port;
	}

	public void Stop() => listener.Stop();

	void Serve(TcpClient client)
	{
		using (client)
		using (NetworkStream stream = client.GetStream())
		{
			StreamReader reader = new StreamReader(stream, Encoding.ASCII);
			string[] requestLine = (reader.ReadLine() ?? string.Empty).Split(' ');
			int length = 0;
			string header;
			while (!string.IsNullOrEmpty(header = reader.ReadLine()))
			{
				if (header.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
				{
					length = int.Parse(header.Substring("Content-Length:".Length).Trim());
				}
			}
			char[] form = new char[length];
			reader.ReadBlock(form, 0, length);
			int status = 200;
			string body;
			Uri uri;
			if (requestLine.Length < 2 || !Uri.TryCreate(new Uri("http://localhost"), requestLine[1], out uri) || !uri.AbsolutePath.EndsWith("/subscribe_service.php"))
			{
				status = 404;
				body = "Not found";
			}
			else
			{
				body = Subscribe(new string(form));
			}
			byte[] content = Encoding.UTF8.GetBytes(body);
			string head = $"HTTP/1.1 {status} {(status == 200 ? "OK" : "Not Found")}\r\nContent-Type: text/plain\r\nContent-Length: {content.Length}\r\nConnection: close\r\n\r\n";
			stream.Write(Encoding.ASCII.GetBytes(head));
			stream.Write(content);
		}
	}

	string Subscribe(string form)
	{
		var values = new Dictionary<string, string>();
		foreach (string pair in form.Split('&', StringSplitOptions.RemoveEmptyEntries))
		{
			string[] kv = pair.Split('=', 2);
			values[WebUtility.UrlDecode(kv[0])] = kv.Length > 1 ? WebUtility.UrlDecode(kv[1]) : string.Empty;
		}
		values.TryGetValue("email", out string email);
		if (string.IsNullOrEmpty(values.GetValueOrDefault("password")) || string.IsNullOrEmpty(values.GetValueOrDefault("list_ids")))
		{
			return "Refused: the password and list_ids are required";
		}
		if (string.IsNullOrWhiteSpace(email) || !MailAddress.TryCreate(email, out MailAddress address) || address.Address != email || !address.Host.Contains('.'))
		{
			return "Refused: not a valid email address";
		}
		lock (subscribed)
		{
			if (!subscribed.Add(email))
			{
				return "Refused: " + email + " is already on the list";
			}
		}
		Console.WriteLine("Subscribed: " + email);
		return "Subscription successful for " + email;
	}

	public static void Main(string[] args)
	{
		int port = args.Length > 1 && args[0] == "--port" ? int.Parse(args[1]) : 8025;
		MailingListService service = new MailingListService();
		Console.WriteLine("Mailing list stand-in on 127.0.0.1:" + service.Start(port) + "; Ctrl+C stops it");
		System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
	}
}
