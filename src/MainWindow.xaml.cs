/*
 * Builds a grid of buttons from a Game's roles: each section gets a column with its stations
 * beneath it, and an extra button for other talks fills the last row. A clicked button opens a
 * Sender window for that role and hides this window. One background thread keeps playing incoming
 * audio while Sender.IsRecord is false. A second thread watches the file at App.InputData and,
 * when its write time changes, has the UI thread rebuild the grid from a fresh deserialize. Both
 * threads are aborted when the window closes.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using log4net;
using Selector.Entity;

namespace Selector
{
	public partial class MainWindow
	{
		private readonly Thread _tPlay;
		private readonly Thread _tUpdate;
		private Game _game;
		/// <summary>
		/// Ticks of the last write time seen on the input file; 0 means it has not yet been read,
		/// so the first sighting is only stored and does not reload.
		/// </summary>
		private long _writeTime;
		/// <summary>
		/// Label text used when a role has no surname.
		/// </summary>
		private const string DEF_NAME = "Преподаватель";

		public MainWindow(Game game)
		{
			InitializeComponent();

			_game = game;

			// Создание потока воспроизведения файлов
			_tPlay = new Thread(() =>
			{
				while (true)
				{
					// Playback waits while recording, and Play.PlayFile blocks until a file ends,
					// so messages play one after another.
					if (!Sender.IsRecord)
						Audio.Play.PlayFile();
					Thread.Sleep(100);
				}
			});

			// Создание потока обновления
			_tUpdate = new Thread(() =>
			{
				while (true)
				{
					var path = App.InputData;
					if (File.Exists(path))
					{
						var fileInfo = new FileInfo(path);
						if (fileInfo.LastWriteTime.Ticks != _writeTime)
						{
							if (_writeTime == 0)
							{
								_writeTime = fileInfo.LastWriteTime.Ticks;
								// Skips the sleep, but the next pass finds the ticks equal and
								// sleeps then.
								continue;
							}

							_writeTime = fileInfo.LastWriteTime.Ticks;
							// Init touches WPF controls, so it must run on the UI thread; clearing
							// _game makes Init read the file again.
							Dispatcher?.BeginInvoke((Action) (() =>
							{
								_game = null;
								Init();
							}));
						}
					}
					Thread.Sleep(100);
				}
			});

			_tPlay.Start();
			_tUpdate.Start();

			// Without this the endless loops would keep running after the window closes.
			Closing += Dispose;

			if (!Init())
				Close();
		}

		/// <summary>
		/// Вная инициализация
		/// </summary>
		private bool Init()
		{
			// A null _game forces a read through App.Deserialize; if that also yields null, Init
			// returns false and the current grid stays.
			if (_game == null)
				_game = App.Deserialize();
			if (_game == null)
				return false;

			try
			{
				// Any role whose type is not section is treated as a station.
				var roles = _game.Roles.DefaultIfEmpty().ToList();
				var sections = roles.Where(s => s.RoleType == RoleType.SECTION).ToList();
				var dncs = roles.Where(s => s.RoleType != RoleType.SECTION).ToList();

				Root.ColumnDefinitions.Clear();
				Root.RowDefinitions.Clear();
				Root.Children.Clear();

				if (sections.Any())
				{
					for (var i = 0; i < sections.Count; i++)
						Root.ColumnDefinitions.Add(new ColumnDefinition());
					// Rows: one for the section headers, one for each non-section role in total
					// (so every section has room), and one for the other-talks button; for 2
					// sections and 3 stations this gives 2 columns and 5 rows.
					for (var i = 0; i < dncs.Count + 2; i++)
						Root.RowDefinitions.Add(new RowDefinition());

					for (var i = 0; i < sections.Count; i++)
					{
						var section = sections[i];

						var sp = new StackPanel();
						var ln = new Label
						{
							Content = string.IsNullOrEmpty(section.Surname) ? DEF_NAME : section.Surname,
							Foreground = Brushes.DimGray
						};
						var btn = new Button
						{
							Content = section.RoleName,
							Style = (Style) FindResource(section.Ip == _game.Ip ? "DncOwnerButton" : "DncButton")
						};

						sp.Children.Add(ln);
						sp.Children.Add(btn);

						Grid.SetColumn(sp, i);
						Grid.SetRow(sp, 0);

						Root.Children.Add(sp);

						// Stations are tied to a section by Owner equal to its RoleName; a station
						// whose Owner matches no section is not shown.
						var stations = dncs.Where(s => s.Owner == section.RoleName).ToArray();
						for (var a = 0; a < stations.Length; a++)
						{
							var station = stations[a];
							var sp1 = new StackPanel();
							var ln1 = new Label
							{
								Content = string.IsNullOrEmpty(station.Surname) ? DEF_NAME : station.Surname,
								Foreground = Brushes.DimGray
							};
							var btn1 = new Button
							{
								Content = station.RoleName,
								IsEnabled = !string.IsNullOrEmpty(station.Ip),
								Style = (Style) FindResource(station.Ip == _game.Ip ? "DncOwnerButton" : "DncButton")
							};

							sp1.Children.Add(ln1);
							sp1.Children.Add(btn1);

							Grid.SetColumn(sp1, i);
							Grid.SetRow(sp1, a + 1);

							Root.Children.Add(sp1);
						}
					}

					var btnOtherLine = new Button
					{
						Content = "остальные переговоры",
						IsEnabled = true,
						Style = (Style) FindResource("DncOtherButton")
					};

					// Spans all section columns and sits in the last row.
					Grid.SetColumnSpan(btnOtherLine, sections.Count);
					Grid.SetRow(btnOtherLine, Root.RowDefinitions.Count - 1);
					Root.Children.Add(btnOtherLine);
				}
				else
				{
					// With no sections, one column is used: a row for each role, plus the last row
					// for the other-talks button.
					for (var i = 0; i < dncs.Count + 1; i++)
						Root.RowDefinitions.Add(new RowDefinition());

					for (var i = 0; i < dncs.Count; i++)
					{
						var dnc = dncs[i];
						var btn = new Button
						{
							Content = dnc.RoleName,
							IsEnabled = !string.IsNullOrEmpty(dnc.Ip),
							Style = (Style) FindResource(dnc.Ip == _game.Ip ? "DncOwnerButton" : "DncButton")
						};

						Grid.SetColumn(btn, 0);
						Grid.SetRow(btn, i);

						Root.Children.Add(btn);
					}

					var btnOtherLine = new Button
					{
						Content = "остальные переговоры",
						IsEnabled = true,
						Style = (Style) FindResource("DncOtherButton")
					};

					Grid.SetColumn(btnOtherLine, 0);
					Grid.SetRow(btnOtherLine, Root.RowDefinitions.Count - 1);
					Root.Children.Add(btnOtherLine);
				}

				// Handlers are attached after layout, one level deep into each StackPanel;
				// Root.Children was cleared above, so a reload does not stack handlers on old
				// buttons.
				foreach (UIElement ui in Root.Children)
				{
					if (ui is StackPanel st)
					{
						foreach (var o in st.Children)
						{
							if (o is Button btn)
								btn.Click += Button_Click;
						}
					}
					else if (ui is Button btn)
						btn.Click += Button_Click;
				}

				return true;
			}
			catch (Exception e)
			{
				Log.Error(e.Message);
			}

			return false;
		}

		private static readonly ILog
			Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			// A reload that could not read the session file leaves the old panel and no game.
			if (_game == null)
				return;

			// The button text is the lookup key; the other-talks text normally matches no role, so
			// the recipient falls back to the game's own Ip.
			var roleName = (string) ((Button) e.OriginalSource).Content;
			// If role names repeat, the last one wins.
			var role = _game.Roles.LastOrDefault(r => r.RoleName == roleName);
			var senderWindow = new Sender(roleName, _game.Ip, role != null ? role.Ip : _game.Ip) {Owner = this};
			senderWindow.Show();
			// The Sender window is owned by this one, which is only hidden and can be shown again.
			Hide();
		}

		private void Dispose(object sender, EventArgs e)
		{
			_tPlay?.Abort();
			_tUpdate?.Abort();
		}

		private void MainWindow_OnKeyDown(object sender, KeyEventArgs e)
		{
			switch (e.Key)
			{
				case Key.Escape:
					Close();
					break;
				case Key.F5:
					// F5 forces the same reread from the input file that a change to that file
					// triggers.
					_game = null;
					Init();
					break;
			}
		}
	}
}
