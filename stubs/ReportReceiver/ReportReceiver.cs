// Stands in for the game maker's report server (report.php): an HttpListener on 127.0.0.1 that keeps the posted
// "data" form fields (ExceptionLogger's error reports) with their product_id, in memory and appended to a file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

public class ReportReceiver : IDisposable {
	public class Report { public string ProductId, Data; }

	readonly HttpListener listener = new HttpListener();
	readonly List<Report> reports = new List<Report>();
	public readonly int Port;
	public readonly string LogFile;
	// the URL for ExceptionLogger.url: the product id goes at its end
	public string Url { get { return "http://127.0.0.1:" + Port + "/report.php?product_id="; } }

	// port 0: a free one
	public ReportReceiver(int port = 0, string logFile = null) {
		if (port == 0) {
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
		}
		Port = port;
		LogFile = logFile ?? Path.Combine(Path.GetTempPath(), "reports-" + port + ".txt");
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		Task.Run(Serve);
	}

	public Report[] Reports { get { lock (reports) return reports.ToArray(); } }

	async Task Serve() {
		while (listener.IsListening) {
			HttpListenerContext c;
			try { c = await listener.GetContextAsync(); } catch (Exception) { return; }
			string body = new StreamReader(c.Request.InputStream).ReadToEnd();
			foreach (string field in body.Split('&')) {
				string[] kv = field.Split('=', 2);
				if (kv.Length < 2 || kv[0] != "data") continue;
				Report r = new Report { ProductId = c.Request.QueryString["product_id"], Data = WebUtility.UrlDecode(kv[1]) };
				lock (reports) {
					reports.Add(r);
					File.AppendAllText(LogFile, "product_id=" + r.ProductId + "\n" + r.Data + "\n");
				}
				Console.WriteLine("report received, product_id=" + r.ProductId + ":\n" + r.Data);
			}
			c.Response.Close();
		}
	}

	public void Dispose() { listener.Close(); }

	public static void Main(string[] args) {
		ReportReceiver receiver = new ReportReceiver(args.Length > 0 ? int.Parse(args[0]) : 8765, args.Length > 1 ? args[1] : null);
		Console.WriteLine("report receiver at " + receiver.Url + ", keeping reports in " + receiver.LogFile);
		Thread.Sleep(Timeout.Infinite);
	}
}
