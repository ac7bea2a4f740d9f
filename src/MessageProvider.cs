using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using log4net;
using Selector.Entity;

namespace Selector
{
	/// <summary>
	/// Voice messages between stations over TCP, one a connection: the file name (BinaryWriter
	/// string), its length (Int32) and its bytes. Received ones wait in a queue for the play thread.
	/// </summary>
	public static class MessageProvider
	{
		private const int PORT = 5050;

		private static readonly ConcurrentQueue<Response> _queue = new ConcurrentQueue<Response>();

		private static readonly ILog
			Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// The oldest message, left in the queue, or null.
		/// </summary>
		public static Response Get()
		{
			return _queue.TryPeek(out var response) ? response : null;
		}

		public static void Del()
		{
			_queue.TryDequeue(out _);
		}

		/// <summary>
		/// Accepts connections on a background thread and queues the message each carries; a
		/// connection that breaks is logged and the next one is awaited.
		/// </summary>
		public static void Listen()
		{
			var listener = new TcpListener(IPAddress.Any, PORT);
			listener.Start();
			new Thread(() =>
			{
				while (true)
				{
					try
					{
						using (var client = listener.AcceptTcpClient())
						using (var reader = new BinaryReader(client.GetStream()))
						{
							var name = reader.ReadString();
							var length = reader.ReadInt32();
							var content = reader.ReadBytes(length);
							if (content.Length != length)
								throw new EndOfStreamException($"{name}: {content.Length} of {length} bytes");
							_queue.Enqueue(new Response {Name = name, Content = content});
						}
					}
					catch (Exception e)
					{
						Log.Error(e.Message);
					}
				}
			}) {IsBackground = true}.Start();
		}

		/// <summary>
		/// Sends the file under its own name; a recipient that can't be reached is logged.
		/// </summary>
		public static void Send(string ip, string file)
		{
			try
			{
				var content = File.ReadAllBytes(file);
				using (var client = new TcpClient(ip, PORT))
				using (var writer = new BinaryWriter(client.GetStream()))
				{
					writer.Write(Path.GetFileName(file));
					writer.Write(content.Length);
					writer.Write(content);
				}
			}
			catch (Exception e)
			{
				Log.Error(e.Message);
			}
		}
	}
}
