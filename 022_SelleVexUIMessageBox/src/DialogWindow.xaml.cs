/*
 * WPF dialog used by DialogFactory in two forms. One is a closable message window with a single OK
 * button and an optional details expander. The other is a choice window with two labelled buttons
 * and no close box. The buttons write the choice into DialogFactory.DialogResult, then let the
 * Closing handler allow the window to shut. The icon is converted from a GDI bitmap into a WPF
 * image source, and the GDI handle is freed afterwards.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using SelleVex.Parameters;

namespace SelleVex.UI.MessageBox
{
	/// <summary>
	///   Логика взаимодействия для DialogWindow.xaml
	/// </summary>
	public partial class DialogWindow
	{
		/// <summary>
		/// Win32 system-menu command id for Close; MF_BYCOMMAND makes RemoveMenu treat its position
		/// argument as that id.
		/// </summary>
		private const uint SC_CLOSE = 0xF060;

		private const uint MF_BYCOMMAND = 0x00000000;

		public DialogWindow()
		{
			InitializeComponent();

			TextBlock_DebugDetails.Text = "";
			// The window icon is chosen from the application's resources by
			// SharedSettings.Current.IconSet.
			Icon =
				new BitmapImage(new Uri($"pack://application:,,,/SELLEVEX;component/Images/AppIcons/State1_Color{SharedSettings.Current.IconSet}.ico"));
		}

		//!! Дефолтный конструктор обязател, нужен для InitializeComponent в дочерних

		public DialogWindow(string message, string caption, MelviliaMsgBoxImage image, string stackTrace)
			: this()
		{
			// Message windows may close any way; the details expander appears only when stackTrace
			// is non-empty.
			windowCanClose = true;

			TextBlock_Message.Text = message;
			Title = caption;

			Button_Left.Visibility = Visibility.Hidden;
			Button_Right.Content = "ОК";
			Button_Right.IsDefault = true;

			if (string.IsNullOrEmpty(stackTrace))
			{
				Expander1.Visibility = Visibility.Hidden;
			}
			else
			{
				Expander1.Visibility = Visibility.Visible;
				TextBlock_DebugDetails.Text = stackTrace;
			}

			ShowImage(GetImage(image));
		}

		/// <summary>
		///   Для диалогов без возможности крестика и с доп. кнопкой (ДА-НЕЕТ, ОК-ОТМЕНА и т.д.)
		/// </summary>
		public DialogWindow(string message, MelviliaMsgBoxButtonSet button, MelviliaMsgBoxButtonsState buttonState)
			: this()
		{
			// Choice windows refuse to close until a button click sets windowCanClose, so closing
			// requires a button and a recorded result.
			windowCanClose = false;
			Title = "Внимание";
			TextBlock_Message.Text = message;
			Expander1.Visibility = Visibility.Collapsed;
			ShowImage(GetImage(MelviliaMsgBoxImage.Warning));

			switch (button)
			{
				case MelviliaMsgBoxButtonSet.OKCancel:
					Button_Left.Content = "ОК";
					Button_Right.Content = "Отмена";
					break;
				case MelviliaMsgBoxButtonSet.ContinueCancel:
					Button_Left.Content = "Продолжить";
					Button_Right.Content = "Отмена";
					break;
				case MelviliaMsgBoxButtonSet.ContinueTerminate:
					Button_Left.Content = "Продолжить";
					Button_Right.Content = "Завершить";
					break;
				case MelviliaMsgBoxButtonSet.RetryContinue:
					Button_Left.Content = "Повторить";
					Button_Right.Content = "Продолжить";
					break;
				case MelviliaMsgBoxButtonSet.YesNo:
					Button_Left.Content = "Да";
					Button_Right.Content = "Нет";
					break;
				// An unlisted value keeps whatever captions the buttons already have.
				default:
					break;
			}

			// DisableLeft disables only the left button and DisableRight only the right one.
			if (buttonState != MelviliaMsgBoxButtonsState.EnableAll)
			{
				Button_Left.IsEnabled = buttonState != MelviliaMsgBoxButtonsState.DisableLeft;
				Button_Right.IsEnabled = buttonState != MelviliaMsgBoxButtonsState.DisableRight;
			}
		}

		/// <summary>
		/// Unmapped values return null, which ShowImage treats as no image.
		/// </summary>
		private Icon GetImage(MelviliaMsgBoxImage image)
		{
			switch (image)
			{
				case MelviliaMsgBoxImage.Information:
					return SystemIcons.Information;
				case MelviliaMsgBoxImage.Warning:
					return SystemIcons.Warning;
				case MelviliaMsgBoxImage.Error:
					return SystemIcons.Error;
				default:
					return null;
			}
		}

		private void ShowImage(Icon icon)
		{
			if (icon != null)
			{
				//  Получение встроенной иконки
				using (Bitmap bitmap = icon.ToBitmap())
				{
					// GetHbitmap creates a GDI object the garbage collector does not free, so
					// DeleteObject in finally releases it even if conversion throws.
					IntPtr hBitmap = bitmap.GetHbitmap();
					try
					{
						//  Преобразование иконки в нужный формат
						var bitmapSource =
							Imaging.CreateBitmapSourceFromHBitmap(hBitmap,
								IntPtr.Zero,
								Int32Rect.Empty,
								BitmapSizeOptions.FromWidthAndHeight(bitmap.Width, bitmap.Height));

						Image_Message.Source = bitmapSource;
					}
					finally
					{
						DeleteObject(hBitmap);
					}
				}
			}
		}

		#region События

		private bool windowCanClose;

		/// <summary>
		/// Cancels every close attempt, Alt+F4 included, while windowCanClose is false.
		/// </summary>
		private void Window_Closing(object sender, CancelEventArgs e)
		{
			if (!windowCanClose)
			{
				//ignore closing event when false
				e.Cancel = true;
			}
		}

		private void Button_Left_Click(object sender, RoutedEventArgs e)
		{
			// The result is stored before closing, so the DialogFactory caller that is waiting
			// reads it once the thread ends.
			DialogFactory.DialogResult = true;
			windowCanClose = true;
			Close();
		}

		private void Button_Right_Click(object sender, RoutedEventArgs e)
		{
			DialogFactory.DialogResult = false;
			windowCanClose = true;
			Close();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			DisableCloseButton();
		}

		#endregion

		#region Отключение кнопки Закрыть

		[DllImport("user32.dll")]
		private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

		[DllImport("user32.dll")]
		private static extern uint RemoveMenu(IntPtr hMenu, uint nPosition, uint wFlags);

		[DllImport("gdi32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool DeleteObject(IntPtr hObject);

		/// <summary>
		/// Removing Close from the system menu disables the title-bar close box; this needs the
		/// window handle, which exists once the window has loaded.
		/// </summary>
		private void DisableCloseButton()
		{
			var windowHelper = new WindowInteropHelper(this);
			IntPtr windowHandle = windowHelper.Handle;
			IntPtr hMenu = GetSystemMenu(windowHandle, false);
			RemoveMenu(hMenu, SC_CLOSE, MF_BYCOMMAND);
		}

		#endregion

		private void copyButton_Click(object sender, RoutedEventArgs e)
		{
			// Trim drops the trailing line break when there are no details.
			var textToCopy = TextBlock_Message.Text + "\r\n" + TextBlock_DebugDetails.Text;
			Clipboard.SetText(textToCopy.Trim());
		}
	}
}
