namespace SylaVia.Properties
{
	/// <summary>
	/// Строго типизированный доступ к ресурсам сборки (картинки окна QueryMasterForm)
	/// </summary>
	internal static class Resources
	{
		private static global::System.Resources.ResourceManager resourceMan;

		internal static global::System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if (resourceMan == null)
					resourceMan = new global::System.Resources.ResourceManager("SylaVia.Properties.Resources", typeof(Resources).Assembly);
				return resourceMan;
			}
		}

		internal static global::System.Drawing.Bitmap saveHS => (global::System.Drawing.Bitmap)ResourceManager.GetObject("saveHS");

		internal static global::System.Drawing.Bitmap Start16 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("Start16");

		internal static global::System.Drawing.Bitmap Services_5724 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("Services_5724");

		internal static global::System.Drawing.Bitmap Clearallrequests_8816 => (global::System.Drawing.Bitmap)ResourceManager.GetObject("Clearallrequests_8816");
	}
}
