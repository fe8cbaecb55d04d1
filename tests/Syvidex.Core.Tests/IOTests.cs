/*
 * Exercises the stream and network helpers over loopback sockets and memory streams. The tests
 * cover framed DataPacket exchange, the text and binary reads of Connection, TcpServer with
 * TcpConnection, an XModem transfer with its failure cases, LogWriter output and WebPoster against
 * HttpListener. Pair gives two connected NetworkStreams, so one side can run in a Task while the
 * test drives the other, and FreePort finds a port for servers that take a port number. Most
 * failure cases feed a short or corrupt byte sequence and check the exception message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Syvidex.IO;
using Syvidex.Net;
using Xunit;

namespace Syvidex.Core.Tests
{
	public class IOTests
	{
		/// <summary>
		/// Binding port 0 lets the OS choose a free port; the listener is stopped at once so the
		/// caller can bind that port itself.
		/// </summary>
		private static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		/// <summary>
		/// Index 0 is the connecting client's stream and index 1 is the accepted side; stopping the
		/// listener leaves the accepted connection open.
		/// </summary>
		private static NetworkStream[] Pair()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			TcpClient client = new TcpClient();
			client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
			NetworkStream[] streams = { client.GetStream(), listener.AcceptTcpClient().GetStream() };
			listener.Stop();
			return streams;
		}

		[Fact]
		public void DataPacketsOverStream()
		{
			NetworkStream[] streams = Pair();
			DataPacketConnection client = new DataPacketConnection(streams[0]);
			DataPacketConnection server = new DataPacketConnection(streams[1]);
			DataPacket request = new DataPacket(DataPacketType.Request);
			request.Parameters.Add("Command", "Ping");
			request.Parameters.Add("Count", 3);
			request.Data = new byte[] { 1, 2, 3 };
			// The server side runs in a Task so that SendCommand can write the request and wait
			// for the reply on the test thread.
			Task<DataPacket> received = Task.Run(() =>
			{
				DataPacket packet = server.ReadPacket();
				DataPacket reply = new DataPacket(DataPacketType.PositiveReply);
				// The parameter was added as Command but is read as command, so parameter lookups
				// ignore case.
				reply.Parameters.Add("Echo", packet.Parameters.GetString("command"));
				server.WritePacket(reply);
				return packet;
			});
			DataPacket answer = client.SendCommand(request);
			Assert.Equal(DataPacketType.PositiveReply, answer.Type);
			Assert.Equal("Ping", answer.Parameters.GetString("Echo"));
			// The reply has parameters but no Data, so only HasParameters is set; the empty packet
			// below has neither and gets None.
			Assert.Equal(DataPacketFlags.HasParameters, answer.Flags);
			Assert.Equal(DataPacketType.Request, received.Result.Type);
			Assert.Equal(3, received.Result.Parameters.GetInteger("Count"));
			Assert.Equal(new byte[] { 1, 2, 3 }, received.Result.Data);

			DataPacket empty = DataPacket.FromArray(new DataPacket(DataPacketType.NegativeReply).ToArray());
			Assert.Equal(DataPacketType.NegativeReply, empty.Type);
			Assert.Equal(DataPacketFlags.None, empty.Flags);

			NetworkPacket network = new NetworkPacket();
			network.SetHeader(new byte[] { (byte)'+', 2 });
			Assert.Equal(new byte[] { (byte)'+', 2 }, network.GetBytes());
			// A one-byte header is refused, while two bytes are accepted.
			Assert.Throws<Exception>(() => network.SetHeader(new byte[1]));
		}

		[Fact]
		public void ConnectionReadsLinesStringsAndStopsAtTheEnd()
		{
			MemoryStream data = new MemoryStream();
			// Writes and reads share one MemoryStream, so the position is reset to 0 before
			// reading.
			Connection connection = new Connection(data, Encoding.UTF8);
			connection.WriteLine("first");
			connection.Write("ab\u00e9");
			connection.Write(7);
			data.Position = 0;
			Assert.Equal("first", connection.ReadLine());
			Assert.Equal("a", connection.ReadString(1));
			// ReadString counts characters, not bytes: é takes two bytes in UTF-8 but counts as
			// one.
			Assert.Equal("b\u00e9", connection.ReadString(2));
			Assert.Equal(7, connection.ReadInt32());
			// At the end of the stream ReadByte throws IOException, while ReadLine returns null.
			// With a ConnectionLost handler attached, ReadInt32 still throws.
			Assert.Throws<IOException>(() => connection.ReadByte());
			Assert.Null(connection.ReadLine());
			connection.ConnectionLost += (sender, e) => { };
			Assert.Throws<IOException>(() => connection.ReadInt32());
		}

		[Fact]
		public void TcpServerAndClient()
		{
			int port = FreePort();
			TcpServer server = new TcpServer(port);
			TcpConnection served = null;
			// The handler runs once per client. It reads one line, answers with # and the
			// connection ID, and then closes, which the client sees as the end of the stream.
			server.ClientConnect += (sender, context) =>
			{
				served = context.Connection;
				context.Connection.Encoding = Encoding.ASCII;
				context.Connection.WriteLine("#" + context.ConnectionID + " " + context.Connection.ReadLine());
				context.Connection.Close();
			};
			server.StartListen();
			// A second server on the same port fails when it starts listening.
			Assert.Throws<SocketException>(() => new TcpServer(port).StartListen());
			TcpConnection client = null;
			// The connect is retried while it throws SocketException, up to 51 attempts about 20
			// ms apart, and then the last exception is rethrown.
			for (int i = 0; client == null; i++)
			{
				try { client = new TcpConnection("127.0.0.1", port); }
				catch (SocketException) { if (i == 50) throw; Thread.Sleep(20); }
			}
			client.Encoding = Encoding.ASCII;
			NetworkStream[] source = Pair();
			source[0].Write(Encoding.ASCII.GetBytes("hel"), 0, 3);
			// The source sends hel, then after 200 ms sends the rest of the line and closes.
			// Write(Stream) has to keep copying until the source ends, so the server reads the
			// whole line hello.
			Task.Run(() => { Thread.Sleep(200); source[0].Write(Encoding.ASCII.GetBytes("lo\r\n"), 0, 4); source[0].Close(); });
			client.Write(source[1]);
			// The first connection gets ID 1.
			Assert.Equal("#1 hello", client.ReadLine());
			Assert.Throws<IOException>(() => client.ReadByte());
			Assert.False(served.IsConnected);
			client.Close();
			server.Close();
			Assert.False(server.IsListening);
		}

		[Fact]
		public void XModemTransfer()
		{
			// The 300-byte file travels as three packets, which the event reports as 1 to 3. Byte
			// 260 is set to 0x1A, and the received copy must still equal the file byte for byte.
			byte[] file = new byte[300];
			for (int i = 0; i < file.Length; i++)
				file[i] = (byte)('a' + i % 26);
			file[260] = 0x1A;
			NetworkStream[] streams = Pair();
			XModemReader reader = new XModemReader(streams[1]);
			List<byte> packets = new List<byte>();
			reader.XModemPacketEvent += (sender, e) => packets.Add(e.Packet.PacketNumber);
			// The sender runs in a Task because Send and Recieve each wait on the other side.
			Task send = Task.Run(() => new XModemWriter(streams[0]).Send(new MemoryStream(file)));
			MemoryStream received = new MemoryStream();
			reader.Recieve(received);
			send.Wait();
			Assert.Equal(file, received.ToArray());
			Assert.Equal(new byte[] { 1, 2, 3 }, packets);

			NetworkStream[] cut = Pair();
			// Three bytes followed by a closed stream make the reader fail with the error-limit
			// message.
			cut[0].Write(new byte[] { 1, 1, 0xFE }, 0, 3);
			cut[0].Close();
			Assert.Equal("The number of errors has reached the limit.", Assert.Throws<Exception>(() => new XModemReader(cut[1]).Recieve(new MemoryStream())).Message);
			NetworkStream[] empty = Pair();
			// A single byte 4 with no packets ends the transfer with nothing written.
			empty[0].WriteByte(4);
			MemoryStream none = new MemoryStream();
			new XModemReader(empty[1]).Recieve(none);
			Assert.Equal(0, none.Length);
			NetworkStream[] junk = Pair();
			// The writer sees ten A bytes and then 0x18 instead of a reply it accepts, and gives
			// up with the same error-limit message.
			junk[0].Write(new byte[] { 0x41, 0x41, 0x41, 0x41, 0x41, 0x41, 0x41, 0x41, 0x41, 0x41, 0x18 }, 0, 11);
			Assert.Equal("The number of errors has reached the limit.", Assert.Throws<Exception>(() => new XModemWriter(junk[1]).Send(new MemoryStream(file))).Message);

			XModemPacket packet = new XModemPacket();
			packet.PacketNumber = 7;
			// The data is taken from offset 10 of the file, and reading GetBytes back gives packet
			// number 7.
			packet.SetData(file, 10);
			byte[] bytes = (byte[])packet.GetBytes().Clone();
			Assert.Equal(7, new XModemPacket(bytes).PacketNumber);
			// Flipping one bit at byte 20 breaks the checksum.
			bytes[20] ^= 1;
			Assert.Equal("Invalid checksum.", Assert.Throws<Exception>(() => new XModemPacket(bytes)).Message);
			// Zeroing byte 2 makes the number check fail. That message is the one reported even
			// though the checksum is also wrong, so the number is checked first.
			bytes[2] = 0;
			Assert.Equal("Invalid packet number.", Assert.Throws<Exception>(() => new XModemPacket(bytes)).Message);
			NetworkStream[] bad = Pair();
			// Ten copies of the broken packet before byte 4 are enough to reach the reader's error
			// limit.
			for (int i = 0; i < 10; i++)
				bad[0].Write(bytes, 0, bytes.Length);
			bad[0].WriteByte(4);
			Assert.Equal("The number of errors has reached the limit.", Assert.Throws<Exception>(() => new XModemReader(bad[1]).Recieve(new MemoryStream())).Message);
		}

		[Fact]
		public void LogWriterAppendsLines()
		{
			string path = Path.GetTempFileName();
			LogWriter log = new LogWriter(path);
			// The tab is written as a space, as the first line's pattern shows, and each line
			// starts with a millisecond timestamp and |.
			log.Write("hello\tworld");
			log.Write("{0}+{1}", 1, 2);
			// An exception is logged as ***, its type and its message, followed by [.
			log.Write(new InvalidOperationException("boom"));
			log.Dispose();
			string[] lines = File.ReadAllLines(path);
			Assert.Equal(3, lines.Length);
			Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3} \| hello world$", lines[0]);
			Assert.EndsWith("| 1+2", lines[1]);
			Assert.Contains("| *** System.InvalidOperationException: boom [", lines[2]);
			File.Delete(path);

			// The path was just deleted, and with DisableWriting set the writer never creates the
			// file again.
			LogWriter disabled = new LogWriter(path) { DisableWriting = true };
			disabled.Write("nothing");
			disabled.Dispose();
			Assert.False(File.Exists(path));
		}

		[Fact]
		public void WebPosterPosts()
		{
			string prefix = "http://127.0.0.1:" + FreePort() + "/";
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add(prefix);
			listener.Start();
			List<string> bodies = new List<string>();
			Task serve = Task.Run(() =>
			{
				// The listener answers two requests with OK and the third with NotFound; Post
				// returns that status rather than throwing on 404.
				foreach (HttpStatusCode status in new[] { HttpStatusCode.OK, HttpStatusCode.OK, HttpStatusCode.NotFound })
				{
					HttpListenerContext context = listener.GetContext();
					// Each request is recorded as method, content type and body. A string is sent
					// as text/html, and the byte overload uses the type it is given.
					bodies.Add(context.Request.HttpMethod + " " + context.Request.ContentType + " " + new StreamReader(context.Request.InputStream).ReadToEnd());
					context.Response.StatusCode = (int)status;
					context.Response.Close();
				}
			});
			WebPoster poster = new WebPoster(prefix);
			Assert.Equal(HttpStatusCode.OK, poster.Post("hello"));
			Assert.Equal(HttpStatusCode.OK, poster.Post("again"));
			Assert.Equal(HttpStatusCode.NotFound, poster.Post(new byte[] { 65 }, "text/plain"));
			serve.Wait();
			listener.Stop();
			TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
			silent.Start();
			// This listener reads the request until the body x arrives and then closes without
			// answering, so Post throws WebException.
			Task.Run(() =>
			{
				string request = "";
				byte[] buffer = new byte[4096];
				using (Socket socket = silent.AcceptSocket())
					while (!request.EndsWith("\r\n\r\nx"))
						request += Encoding.ASCII.GetString(buffer, 0, socket.Receive(buffer));
			});
			Assert.Throws<WebException>(() => new WebPoster("http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/").Post("x"));
			silent.Stop();
			// bodies is checked only after serve.Wait, so all three requests have been recorded by
			// then.
			Assert.Equal(new[] { "POST text/html hello", "POST text/html again", "POST text/plain A" }, bodies);
		}
	}
}
