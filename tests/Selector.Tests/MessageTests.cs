/*
 * Drives the same TCP listener App starts, over loopback: a message goes out through
 * MessageProvider.Send or SendRaw, WaitForMessage polls the shared queue, and Play.PlayFile then
 * handles the queue head. All tests share one queue, so each leaves it empty; otherwise a later
 * WaitForMessage could return a stale message.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using NAudio.Wave;
using Selector.Audio;
using Selector.Entity;
using Xunit;

namespace Selector.Tests
{
	/// <summary>
	/// Job 5 on one listener, as App starts it: the tests share its queue and leave it empty.
	/// </summary>
	public class MessageTests
	{
		private const int PORT = 5050;

		/// <summary>
		/// Runs once for the class, so the port is bound only once; a second Listen on the same
		/// port would throw.
		/// </summary>
		static MessageTests()
		{
			MessageProvider.Listen();
		}

		[Fact]
		public void SentFileIsQueuedThenWrittenIntoDataFolderAndDequeued()
		{
			var file = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid():N}.wav");
			// 1600 bytes at 8000 Hz, 16-bit mono (16000 bytes a second) is 0.1 s of silence.
			using (var writer = new WaveFileWriter(file, new WaveFormat(8000, 16, 1)))
				writer.Write(new byte[1600], 0, 1600);

			MessageProvider.Send("127.0.0.1", file);
			var name = WaitForMessage().Name;
			Assert.Equal(Path.GetFileName(file), name);

			try
			{
				Play.PlayFile();
			}
			catch (DllNotFoundException)
			{
				// The sound device, which this machine lacks: the last step of PlayFile.
			}

			Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(FileProvider.CreateDir(), name)));
			Assert.Null(MessageProvider.Get());
		}

		[Fact]
		public void MessageNamedOutsideDataFolderIsDropped()
		{
			var outside = Path.Combine(FileProvider.CreateDir(), "../x.wav");
			File.Delete(outside);
			SendRaw("../x.wav", 1, new byte[1]);
			WaitForMessage();

			Play.PlayFile();

			Assert.False(File.Exists(outside));
			Assert.Null(MessageProvider.Get());
		}

		[Fact]
		public void BrokenConnectionIsNotQueuedAndListenerGoesOn()
		{
			// The header promises 10 bytes but only 3 follow, so the listener throws
			// EndOfStreamException and queues nothing, then accepts the next connection.
			SendRaw("broken.wav", 10, new byte[3]);
			SendRaw("whole.wav", 3, new byte[3]);

			Assert.Equal("whole.wav", WaitForMessage().Name);
			MessageProvider.Del();
			Assert.Null(MessageProvider.Get());
		}

		[Fact]
		public void MessageThatCannotBeWrittenStaysQueued()
		{
			// The data folder has no such subfolder, so the write fails and the message should
			// stay at the queue head.
			SendRaw("missing-folder/x.wav", 1, new byte[1]);
			var response = WaitForMessage();

			Play.PlayFile();

			Assert.Same(response, MessageProvider.Get());
			MessageProvider.Del();
		}

		private static void SendRaw(string name, int length, byte[] content)
		{
			using (var client = new TcpClient("127.0.0.1", PORT))
			using (var writer = new BinaryWriter(client.GetStream()))
			{
				writer.Write(name);
				writer.Write(length);
				writer.Write(content);
			}
		}

		private static Response WaitForMessage()
		{
			// At most 100 polls of 50 ms, about 5 seconds.
			for (var i = 0; i < 100 && MessageProvider.Get() == null; i++)
				Thread.Sleep(50);
			return MessageProvider.Get() ?? throw new TimeoutException("no message arrived");
		}
	}
}
