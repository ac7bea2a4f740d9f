using System;
using System.IO;
using System.Reflection;
using log4net;

namespace Selector
{
	/// <summary>
	/// The data folder beside the program, where sent and received messages are kept.
	/// </summary>
	public static class FileProvider
	{
		private const string DIR_NAME = "Data";

		private static readonly ILog
			Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		public static string CreateDir()
		{
			return Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DIR_NAME)).FullName;
		}

		/// <summary>
		/// A failure is logged, not thrown, so the caller can keep the message and try again.
		/// </summary>
		public static void Write(string path, byte[] content)
		{
			try
			{
				File.WriteAllBytes(path, content);
			}
			catch (Exception e)
			{
				Log.Error(e.Message);
			}
		}
	}
}
