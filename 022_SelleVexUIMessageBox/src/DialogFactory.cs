/*
 * Shows user-facing messages and choice dialogs, each on its own STA thread, and can also log them
 * and mail them to an administrator. ShowMessage and ShowMessageStandart write a trace entry, load
 * stored settings, hand them to PrepareSendMail, and may return before any window is built.
 * ShowDialog and ShowDialogThreaded block until the window closes, then return the static
 * DialogResult that DialogWindow's buttons set. PrepareSendMail checks flags and settings before
 * any mail is sent. SendMailAndProcessNotice asks the notice repository whether to send, and
 * SendMailToAdmin does the SMTP exchange.
 */
using System;
using System.Threading;
using System.Windows;
using GarbeVio;
using SelleVex.GeneralViewModels;
using SelleVex.MelviliaDatabase;
using SelleVex.Loggers;
using SelleVex.Parameters;
using MailKit;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;
using Application = System.Windows.Application;
using Rectangle = System.Drawing.Rectangle;

namespace SelleVex.UI.MessageBox
{
	public static class DialogFactory
	{
		/// <summary>
		/// DialogWindow's left button writes true here and its right button writes false; the
		/// threaded dialog methods read it after their window thread ends.
		/// </summary>
		public static bool DialogResult { get; internal set; }

		/// <summary>
		/// Serialises ShowDialog and ShowDialogThreaded, so one caller's wait and read of
		/// DialogResult cannot interleave with another dialog writing it.
		/// </summary>
		private static readonly object DialogResultLock = new object();

		/// <summary>
		///     Диалоговое окошко, обязательно с декабря 2018 для новых диалогов
		/// </summary>
		/// <param name="message">Сообщение</param>
		/// <param name="messageFlags">Тип сообщения и обработка</param>
		/// <param name="stackTrace">Для внутренних ошибок (трассировка), на самом деле - подробное описание исключения</param>
		/// <param name="noticeInfo">Для отправки на почту</param>
		public static void ShowMessage(string message,
			MelviliaMsgBoxFlags messageFlags = MelviliaMsgBoxFlags.Information,
			string stackTrace = null,
			NoticeInfo noticeInfo = null)
		{
			// A trace entry is written only when WriteTraceLog is set and SendMail is not; line
			// breaks are stripped so the entry stays on one log line.
			if (!messageFlags.HasFlag(MelviliaMsgBoxFlags.SendMail) && messageFlags.HasFlag(MelviliaMsgBoxFlags.WriteTraceLog))
			{
				string stackTraceText = string.IsNullOrEmpty(stackTrace) ? "" : "; " + stackTrace;
				TraceLogger.Instance.Write((message + stackTraceText).Replace(Environment.NewLine, string.Empty), nameof(ShowMessage));
			}

			// With no stored settings, mail and both suppression checks are skipped and the
			// message is still shown.
			StoredSettings ss = OpsInDb.Main.GetSS(nameof(ShowMessage));
			if (ss != null)
			{
				// Mail is handled before the suppression checks, so a message that is not shown
				// can still be mailed.
				PrepareSendMail(messageFlags, message, noticeInfo, ss);

				// Hidden messages are dropped while SuppressAlerts is on, unless they carry Oais,
				// which the next check decides instead.
				if (messageFlags.HasFlag(MelviliaMsgBoxFlags.Hidden) && SharedVariables.SuppressAlerts && !messageFlags.HasFlag(MelviliaMsgBoxFlags.Oais))
					return; // не выводим сообщения в FN7

				if (messageFlags.HasFlag(MelviliaMsgBoxFlags.Oais) && !ss.ShowOaisAlerts)
					return; // не выводим сообщения в фоне
			}

			var caption = "Информация";
			var image = MelviliaMsgBoxImage.Information;
			if (messageFlags.HasFlag(MelviliaMsgBoxFlags.Warning))
			{
				caption = "Внимание";
				image = MelviliaMsgBoxImage.Warning;
			}

			// Error is checked after Warning, so it wins: Warning|Error gives Ошибка and the error
			// image, and with neither flag the Information defaults remain.
			if (messageFlags.HasFlag(MelviliaMsgBoxFlags.Error))
			{
				caption = "Ошибка";
				image = MelviliaMsgBoxImage.Error;
			}

			// WPF windows need an STA thread, so the window runs on a new thread set to STA before
			// Start.
			var thrMsgBox = new Thread(() =>
			{
				new DialogWindow(message, caption, image, stackTrace).ShowDialog();
			});
			thrMsgBox.SetApartmentState(ApartmentState.STA);
			thrMsgBox.Start();

			// With Modal the caller blocks until the window closes; otherwise the method returns
			// at once and the window lives on its own thread.
			if (messageFlags.HasFlag(MelviliaMsgBoxFlags.Modal))
			{
				thrMsgBox.Join();
			}
		}

		/// <summary>
		/// Follows the same flow as ShowMessage but shows the stock WPF MessageBox with message and
		/// stackTrace on separate lines, and has no Oais check.
		/// </summary>
		public static void ShowMessageStandart(string message,
			MelviliaMsgBoxFlags messageFlags,
			string stackTrace = null,
			NoticeInfo noticeInfo = null)
		{
			if (!messageFlags.HasFlag(MelviliaMsgBoxFlags.SendMail) && messageFlags.HasFlag(MelviliaMsgBoxFlags.WriteTraceLog))
				TraceLogger.Instance.Write((message + "; " + stackTrace).Replace(Environment.NewLine, string.Empty),
					nameof(ShowMessageStandart));

			StoredSettings ss = OpsInDb.Main.GetSS(nameof(ShowMessageStandart));

			if (ss != null)
			{
				PrepareSendMail(messageFlags, message, noticeInfo, ss);

				if (messageFlags.HasFlag(MelviliaMsgBoxFlags.Hidden) && SharedVariables.SuppressAlerts) return; // не выводим сообщения в FN7
			}

			var caption = "Информация";
			MessageBoxImage mbImage = MessageBoxImage.Asterisk;
			if (messageFlags.HasFlag(MelviliaMsgBoxFlags.Warning))
			{
				caption = "Внимание";
				mbImage = MessageBoxImage.Exclamation;
			}

			if (messageFlags.HasFlag(MelviliaMsgBoxFlags.Error))
			{
				caption = "Ошибка";
				mbImage = MessageBoxImage.Hand;
			}

			var thrMsgBox = new Thread(() =>
			{
				System.Windows.MessageBox.Show(message + "\r\n" + stackTrace, caption, MessageBoxButton.OK, mbImage);
			});
			thrMsgBox.SetApartmentState(ApartmentState.STA);
			thrMsgBox.Start();

			if (messageFlags.HasFlag(MelviliaMsgBoxFlags.Modal))
				thrMsgBox.Join();
		}

		/// <summary>
		///   ДА-НЕТ и подобные в отдельном потоке всю дорогу
		/// </summary>
		/// <param name="message">Сообщение</param>
		/// <param name="button">Набор кнопок</param>
		/// <returns></returns>
		public static bool ShowDialogThreaded(string message, MelviliaMsgBoxButtonSet button)
		{
			// Unlike ShowDialog, no stored settings are loaded, no mail is considered and both
			// buttons stay enabled.
			var thrMsgBox = new Thread(() =>
			{
				new DialogWindow(message, button,MelviliaMsgBoxButtonsState.EnableAll).ShowDialog();
			});
			thrMsgBox.SetApartmentState(ApartmentState.STA);
			// Start and Join sit inside the lock, so the value returned is the one set by this
			// call's window.
			lock (DialogResultLock)
			{
				thrMsgBox.Start();
				thrMsgBox.Join();

				return DialogResult;
			}
		}

		/// <summary>
		///   ДА-НЕТ и подобные в отдельном потоке всю дорогу
		/// </summary>
		/// <param name="message">Сообщение</param>
		/// <param name="button">Набор кнопок</param>
		/// <returns></returns>
		public static bool ShowDialog(string message, MelviliaMsgBoxButtonSet button, MelviliaMsgBoxFlags messageFlags, NoticeInfo noticeInfo = null, MelviliaMsgBoxButtonsState buttonState = MelviliaMsgBoxButtonsState.EnableAll)
		{
			StoredSettings ss = OpsInDb.Main.GetSS(nameof(ShowDialog));

			// Mail is handled before the dialog opens, whichever button is chosen later.
			if (ss != null) PrepareSendMail(messageFlags, message, noticeInfo, ss);

			var thrMsgBox = new Thread(() =>
			{
				new DialogWindow(message, button,buttonState).ShowDialog();
			});
			thrMsgBox.SetApartmentState(ApartmentState.STA);
			lock (DialogResultLock)
			{
				thrMsgBox.Start();
				thrMsgBox.Join();

				return DialogResult;
			}
		}

		private static void PrepareSendMail(MelviliaMsgBoxFlags messageFlags,
			string message,
			NoticeInfo noticeInfo,
			StoredSettings ss)
		{
			// The NoticeLogger entry is written whenever a notice is given with SendMail, even if
			// admin mail is off or a mail setting is empty.
			if (noticeInfo == null) return;

			if (messageFlags.HasFlag(MelviliaMsgBoxFlags.SendMail))
			{
				NoticeLogger.Instance.Write(message, nameof(PrepareSendMail));

				if (ss.IsSendToAdmin)
				{
					if (!string.IsNullOrEmpty(ss.AdminEmailFrom) &&
							!string.IsNullOrEmpty(ss.AdminEmailLogin) &&
							!string.IsNullOrEmpty(ss.AdminEmailPassword) &&
							!string.IsNullOrEmpty(ss.AdminServerSmtp) &&
							!string.IsNullOrEmpty(ss.AdminEmailServerSmdoTo))
					{
						// The subject follows the caption precedence: Error over Warning over
						// Information.
						var bodySubject = "SMDO.Information";
						if (messageFlags.HasFlag(MelviliaMsgBoxFlags.Warning)) bodySubject = "SMDO.Warning";
						if (messageFlags.HasFlag(MelviliaMsgBoxFlags.Error)) bodySubject = "SMDO.Error";

						SendMailAndProcessNotice(noticeInfo, message, bodySubject, ss);
					}
				}
			}
		}


		private static void SendMailAndProcessNotice(NoticeInfo noticeInfo, string message,
			string subject, StoredSettings ss)
		{
			try
			{
				// IsExists reports whether this notice is already recorded, and canSend whether it
				// may be sent again; a recorded notice with canSend false sends nothing.
				bool exist = Notice_Mail_Repository.IsExists(noticeInfo, out bool canSend);

				if (exist)
				{
					if (canSend)
					{
						// The repository changes only after a send returns; if sending throws,
						// there is no insert or update and the error goes to the trace log.
						SendMailToAdmin(message, subject, ss);
						Notice_Mail_Repository.UpdateEndDate(noticeInfo);
					}
				}
				else
				{
					SendMailToAdmin(message, subject, ss);
					Notice_Mail_Repository.Insert(noticeInfo);
				}
			}
			catch (Exception exception)
			{
				TraceLogger.Instance.Write("Ошибка при отправке сообщения на ящик администратора: " + exception.GetRootMessage(),
					nameof(SendMailAndProcessNotice));
			}
		}


		private static void SendMailToAdmin(string body, string subject, StoredSettings ss)
		{
			var message = new MimeMessage
			{
				Subject = subject,
				Body = new TextPart
				{
					Text = body
				}
			};

			// MailboxAddress.Parse throws on a malformed address, which SendMailAndProcessNotice
			// catches.
			message.From.Add(MailboxAddress.Parse(ss.AdminEmailFrom));
			message.To.Add(MailboxAddress.Parse(ss.AdminEmailServerSmdoTo));

			using (var client = new SmtpClient {Timeout = 10800 * 1000 /*3 часа*/})
			{
				// SecureSocketOptions.Auto lets MailKit choose the TLS mode from the port and
				// server.
				client.Connect(ss.AdminServerSmtp, ss.AdminServerSmtpPort, SecureSocketOptions.Auto);
				client.Authenticate(ss.AdminEmailLogin, ss.AdminEmailPassword);
				client.Send(message);
				client.Disconnect(true);
			}
		}

		public static bool AskYesNo(string message, string title)
		{
			// Runs on the calling thread, unlike the other dialogs here, and returns true only
			// when Yes is clicked.
			return System.Windows.MessageBox.Show(message, title, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.OK) ==
			       MessageBoxResult.Yes;
		}
	}
}
