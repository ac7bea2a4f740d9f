using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Xml.Serialization;
using log4net.Config;
using log4net;
using Selector.Entity;

namespace Selector
{
	public partial class App
	{
		private const string DEF_INPUT = "input.xml";

		private static readonly ILog
			Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// The session file: the first command-line argument, else input.xml.
		/// </summary>
		public static string InputData => Environment.GetCommandLineArgs().Skip(1).FirstOrDefault() ?? DEF_INPUT;

		/// <summary>
		/// Reads the session file; null when it is missing or unreadable.
		/// </summary>
		public static Game Deserialize()
		{
			try
			{
				using (var stream = File.OpenRead(InputData))
					return (Game) new XmlSerializer(typeof(Game)).Deserialize(stream);
			}
			catch (Exception e)
			{
				Log.Error(e.Message);
			}

			return null;
		}

		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);
			XmlConfigurator.Configure();
			MessageProvider.Listen();

			var game = Deserialize();
			if (game == null)
			{
				Shutdown();
				return;
			}

			// A window that closed itself in its constructor is no longer MainWindow; the program
			// then shuts down.
			new MainWindow(game);
			MainWindow?.Show();
		}
	}
}
