/*
 * Reads preinstall tracking data for the current bundle id from a JSON file on the device, trying
 * /system/etc/ first and then /storage/sdcard0/, and exposes its psAffiliate value.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using TaldaRio.Extensions;

namespace TaldaRio
{
	public class PreinstallTracking
	{
		private static Hashtable _trackingInfo;
		/// <summary>
		/// Results are cached, but a null result (no file, or an empty one) leaves the cache empty,
		/// so every access reads the file system again.
		/// </summary>
		private static Hashtable trackingInfo { get { if (_trackingInfo == null) _trackingInfo = GetTrackingInfo(); return _trackingInfo; } }
		public static string Affiliate { get { return trackingInfo.NullChain(i => i.GetOrDefault<string>("psAffiliate")); } }

		private static Hashtable GetTrackingInfo()
		{
			try
			{
				var packageName = BaseSettings<ProjectSettings>.GetInstance().GetCurrentPlatformSettings().BundleIdentifier;
				var fileName = "ps_preinstall_" + packageName;
				var text = string.Empty;
				if(File.Exists("/system/etc/" + fileName))
				{
					text = File.ReadAllText("/system/etc/" + fileName);
				}
				else if(File.Exists("/storage/sdcard0/" + fileName))
				{
					text = File.ReadAllText("/storage/sdcard0/" + fileName);
				}
				if(!string.IsNullOrEmpty(text))
					return XUPorterJSON.MiniJsonExtensions.hashtableFromJson(text);
				return null;
			}
			catch (Exception e)
			{
				Debug.LogWarning(e.ToString());
			}
			// Any exception is logged and yields an empty table, which is cached, so Affiliate
			// returns its default without reading the files again.
			return new Hashtable();
		}
	}
}
