using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using NAudio.MediaFoundation;
using NAudio.Wave;
using Selector.Entity;
using log4net;
using System.Reflection;

namespace Selector.Audio
{
	public class Record : IDisposable
	{
		public string OutFile { get; private set; }
		private WaveFileWriter _writer;
		private WaveInEvent _waveIn;
		private readonly object _sync = new object();

		private static readonly ILog
			Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// An empty recipient falls back to the last local address. The file name carries the time
		/// and both addresses.
		/// </summary>
		public Record(string senderIp, string recipientIp)
		{
			if (string.IsNullOrEmpty(recipientIp))
				recipientIp = Dns.GetHostAddresses(Dns.GetHostName()).Last().ToString();

			var time = DateTime.Now.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture);
			var dirPath = FileProvider.CreateDir();
			OutFile = $"{dirPath}/{time}-from{senderIp}-to{recipientIp}.wav";
			MediaFoundationApi.Startup();

			_waveIn = new WaveInEvent();
			_writer = new WaveFileWriter(OutFile, _waveIn.WaveFormat);
		}

		public void StartRecord()
		{
			_waveIn.StartRecording();
			// Each chunk of captured audio is appended to the WAV file, and capture stops once the
			// file passes 30 seconds of audio; a chunk that arrives once Dispose has closed the
			// writer is dropped.
			_waveIn.DataAvailable += (s, a) =>
			{
				lock (_sync)
				{
					if (_writer == null) return;
					_writer.Write(a.Buffer, 0, a.BytesRecorded);
					if (_writer.Position > _waveIn.WaveFormat.AverageBytesPerSecond * 30) _waveIn.StopRecording();
				}
			};
		}

		public void StopRecord()
		{
			_waveIn.StopRecording();
		}

        /// <summary>
        /// Writes an MP3 beside the WAV and deletes the WAV. Where no MP3 encoder is found, the
        /// WAV is kept and its path returned.
        /// </summary>
        private static string ConvertWavToMp3(string source)
		{
            Thread.Sleep(50);

			var destination = Path.ChangeExtension(source, ".mp3");
			using (var rdr = new WaveFileReader(source))
			{
				try
				{
					MediaFoundationEncoder.EncodeToMp3(rdr, destination, 48000);
				}
				catch (InvalidOperationException e)
				{
					Log.Error(e.Message);
					return source;
				}
			}

			File.Delete(source);
			return destination;
		}

		/// <summary>
		/// The writer must be closed before conversion so the WAV header is complete and the file
		/// can be read.
		/// </summary>
		public void Dispose()
		{
			lock (_sync)
			{
				_writer?.Dispose();
				_writer = null;
			}
			_waveIn?.Dispose();
			_waveIn = null;

            try
			{
				// Если аудиофайл существует, его размер больше нуля и в имени файла нет ".mp3"
				if (File.Exists(OutFile) && !OutFile.Contains(".mp3") && new FileInfo(OutFile).Length > 0)
				{
					OutFile = ConvertWavToMp3(OutFile);
				}
			}
			catch (Exception e)
			{
				Log.Error(e.Message);
			}
		}
	}
}
