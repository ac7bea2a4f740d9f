using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Selector.Audio;

namespace Selector
{
	/// <summary>
	/// The talk window: one press starts a recording, the next stops it and sends it to the role.
	/// Closing it shows the panel again.
	/// </summary>
	public partial class Sender
	{
		private const string START_TEXT = "Начать запись";
		private const string STOP_TEXT = "Остановить и отправить";

		/// <summary>
		/// Set while recording, so the play thread holds received messages back.
		/// </summary>
		public static bool IsRecord;

		private readonly string _senderIp;
		private readonly string _recipientIp;
		private Record _record;

		public Sender(string roleName, string senderIp, string recipientIp)
		{
			InitializeComponent();

			_senderIp = senderIp;
			_recipientIp = recipientIp;
			Title = roleName;
			RoleLabel.Content = roleName;
			RecordButton.Content = START_TEXT;
		}

		private void RecordButton_OnClick(object sender, RoutedEventArgs e)
		{
			if (_record != null)
			{
				StopAndSend();
				return;
			}

			_record = new Record(_senderIp, _recipientIp);
			_record.StartRecord();
			IsRecord = true;
			RecordButton.Content = STOP_TEXT;
		}

		/// <summary>
		/// The file is sent off the UI thread, so an unreachable station doesn't freeze the window.
		/// </summary>
		private void StopAndSend()
		{
			var record = _record;
			_record = null;
			record.StopRecord();
			record.Dispose();
			IsRecord = false;
			RecordButton.Content = START_TEXT;
			Task.Run(() => MessageProvider.Send(_recipientIp, record.OutFile));
		}

		private void Sender_OnClosing(object sender, CancelEventArgs e)
		{
			if (_record != null)
				StopAndSend();
			Owner?.Show();
		}

		private void Sender_OnKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
				Close();
		}
	}
}
