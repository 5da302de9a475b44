using System;
using System.Collections.Generic;
using System.Linq;

namespace VellaDor.CryptAPI.Avest
{
	/// <summary>
	/// Служебный класс для подключения к Avest CSP Bel
	/// </summary>
	public static class AvConnector
	{
		private static readonly uint[] _avest_available_types = new uint[] { 422, 423, 424 };

		internal static uint AvestCspType { get; private set; }
		private static IntPtr _HC;
		/// <summary>
		/// Контекст подключения к CSP
		/// </summary>
		public static IntPtr HC
		{
			get { return _HC; }
		}

		private static bool _Connected;
		/// <summary>
		/// Статус подключения к Avest CSP Bel
		/// </summary>
		public static bool Connected
		{
			get { return _Connected; }
		}

		/// <summary>
		/// Подключение к Avest CSP Bel
		/// </summary>
		/// <param name="showUI">true - необходимо подтверждение подключения в диаложном окне, false - без подтверждения</param>
		/// <returns></returns>
		public static AvCmResult Connect(bool showUI = false)
		{
			CheckAvestIsInstalled();
			if (!_Connected)
			{
				if (_HC == IntPtr.Zero)
				{
					AvCmResult res = EdCrypto.AvCmInit(AvCmInitFlags.AVCMF_STARTUP);
					if (res != AvCmResult.AVCMR_SUCCESS)
					{
						return res;
					}
					var flags = showUI ? AvCmLoginFlags.AVCMF_NO_SMCDLG_UI_PROVIDER : (AvCmLoginFlags.AVCMF_NO_SMCDLG_UI_PROVIDER | AvCmLoginFlags.AVCMF_NO_SMCDLG_UI_MANAGER);
					res = EdCrypto.AvCmLogin(0, null, ref _HC, flags);
					if (res != AvCmResult.AVCMR_SUCCESS)
					{
						return res;
					}
				}
				_Connected = true;
			}
			return AvCmResult.AVCMR_SUCCESS;
		}

		/// <summary>
		/// Переподключиться
		/// </summary>
		public static void Reconnect(bool showUI = false)
		{
			Disconnect();
			Connect(showUI);
		}

		/// <summary>
		/// Отключение от Avest CSP Bel
		/// </summary>
		public static void Disconnect()
		{
			if (!_Connected)
			{
				return;
			}
			AvResultProcessor.ThrowExceptionIfNotSuccess(EdCrypto.AvCmLogout(ref _HC));
			AvResultProcessor.ThrowExceptionIfNotSuccess(EdCrypto.AvCmInit(AvCmInitFlags.AVCMF_SHUTDOWN));
			_Connected = false;
			_HC = IntPtr.Zero;
		}

		/// <summary>
		/// Проверка, что установлен Avest CSP Bel
		/// </summary>
		public static void CheckAvestIsInstalled()
		{
			CheckAvestIsInstalledInternal(Advapi32_dll.GetInstalledCSPs());
		}

		internal static void CheckAvestIsInstalledInternal(List<CspProvider> installedCPs)
		{
			foreach (var csptype in _avest_available_types)
			{
				if (installedCPs.Any(x => x.CspType == csptype))
				{
					AvestCspType = csptype;
					return;
				}
			}
			throw new Exception("Необходимо установить Avest CSP Bel.");
		}
	}
}
