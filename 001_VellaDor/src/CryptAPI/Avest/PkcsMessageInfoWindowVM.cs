/*
 * Backs the signature window. Init flattens the signs of all parsed messages into one list sorted
 * newest first, selects the first one, and sets the title and the visibility flag for attribute
 * certificates. Through the OnPropertyChanged override, selecting a sign also selects its first
 * certificate and that certificate's first attribute certificate.
 */
using GarbeVio;
using DravoLio;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

namespace VellaDor.CryptAPI.Avest
{
	internal sealed class PkcsMessageInfoWindowVM : EdBaseViewModel
	{
		private ParsedSign[] _signs;
		private ParsedSign _SelectedSign;
		private string _DatFilename;
		private bool _GotACs;
		private Visibility _VisByGotACs;

		public PkcsMessageInfoWindowVM()
		{
		}

		private string _SignsTitle = "Подписи";
		public string SignsTitle
		{
			get
			{
				return _SignsTitle;
			}
			set
			{
				SetPropertyCustom(ref _SignsTitle, value);
			}
		}

		public ParsedSign[] Signs
		{
			get { return _signs; }
			set { SetPropertyCustom(ref _signs, value); }
		}

		public ParsedSign SelectedSign
		{
			get { return _SelectedSign; }
			set { SetPropertyCustom(ref _SelectedSign, value); }
		}

		public string DatFilename
		{
			get
			{
				return _DatFilename;
			}
			set
			{
				SetPropertyCustom(ref _DatFilename, value);
			}
		}

		public bool GotACs
		{
			get { return _GotACs; }
			set { SetPropertyCustom(ref _GotACs, value); }
		}

		public Visibility VisByGotACs
		{
			get
			{
				return _VisByGotACs;
			}
			set
			{
				SetPropertyCustom(ref _VisByGotACs, value);
			}
		}

		internal void Init(ParsedMessage[] pms)
		{
			var signs = pms.SelectMany(x => x.Signs).ToList();
			GotACs = IsGotACs(pms);
			VisByGotACs = GotACs ? Visibility.Visible : Visibility.Collapsed;
			// Signs without a time sort last, because a null DateTime? compares lower than any
			// date; e.g. times 10:00, null, 12:00 become 12:00, 10:00, null.
			Signs = signs.OrderByDescending(x => x.SignDateTime).ToArray();
			SelectedSign = Signs.FirstOrDefault();
			SignsTitle = $"Подписи (всего: {Signs.Length})";
		}

		private bool IsGotACs(ParsedMessage[] pms)
		{
			foreach (var pm in pms)
			{
				foreach (var sign in pm.Signs)
				{
					foreach (var cert in sign.Certs)
					{
						// A single certificate with at least one attribute certificate is enough
						// to make VisByGotACs Visible.
						if (cert.AttribCertificates.Any())
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		public override void OnPropertyChanged([CallerMemberName] string callerProperty = "")
		{
			base.OnPropertyChanged(callerProperty);
			if (callerProperty == nameof(SelectedSign))
			{
				try
				{
					if (SelectedSign != null)
					{
						// A sign with no certificates leaves SelectedCert null, so the next line
						// throws a NullReferenceException, which is caught and ignored without
						// showing a message.
						SelectedSign.SelectedCert = SelectedSign.Certs.FirstOrDefault();
						SelectedSign.SelectedCert.SelectedAC = SelectedSign.SelectedCert.AttribCertificates.FirstOrDefault();
					}
				}
				catch (NullReferenceException)
				{
				}
				catch (Exception ex)
				{
					EdMessageBox.ShowError(ex.GetRootMessage(), "Ошибка");
				}
			}
		}
	}
}
