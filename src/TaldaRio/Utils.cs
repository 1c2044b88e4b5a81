/*
 * Collects static helpers for the game: Unity object destruction for both play and edit mode, math
 * and enum helpers, path and URL joining, Unix-time conversion, texture loading, file I/O and
 * launching store and mail links. Text and hash file readers and the text writer log their
 * failures and return null or false. ReadFromFile and the byte WriteToFile let exceptions
 * propagate. The mail helpers build the recipient, subject and body from Locales lookups and from
 * game and player state held by singletons. The purchase-validation path collects receipts into a
 * single support mail.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.IO;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
	public static class Utils
	{
		public const float PI_2 = Mathf.PI*2f;
		public const float PI_HALF = Mathf.PI/2f;
		public const string SUPPORT_MAIL_PROP = "game.support.mail";
		public const string SUPPORT_ISSUE_PURCHASE_VALIDATION_FAILED = "PurchaseValidationFailed";

		/// <summary>
		/// UTC origin for all the Unix millisecond and second conversions below.
		/// </summary>
		private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		public static void Destroy(GameObject gameObject)
		{
			try
			{
				// Destroy is deferred to the end of the frame and is only allowed while playing,
				// so edit mode uses DestroyImmediate. Any exception is swallowed.
				if (Application.isPlaying)
					UnityEngine.Object.Destroy(gameObject);

				else
					UnityEngine.Object.DestroyImmediate(gameObject);
			}
			catch
			{
			}
		}

		public static void Destroy(UnityEngine.Object obj)
		{
			try
			{
				if (Application.isPlaying)
					UnityEngine.Object.Destroy(obj);

				else
					UnityEngine.Object.DestroyImmediate(obj);
			}
			catch
			{
			}
		}

		public static string SafeToString(this IFormattable obj)
		{
			// Invariant culture makes 1.5f give "1.5" whatever the device locale.
			return obj.ToString(null, CultureInfo.InvariantCulture);
		}

		public static string ArrayListToString(ArrayList array)
		{
			// ToArray(Type) needs every element to be a string; any other element makes it throw.
			return string.Format("[{0}]", string.Join(", ", (string[]) array.ToArray(Type.GetType("System.String"))));
		}

		public static Color ColorWithAlpha(Color color, float alpha)
		{
			return new Color(color.r, color.g, color.b, alpha);
		}

		public static void SwapPositions(GameObject a, GameObject b, bool local = true)
		{
			Vector3 otmp = local ? a.transform.localPosition : a.transform.position;

			if (local)
			{
				a.transform.localPosition = b.transform.localPosition;
				b.transform.localPosition = otmp;
			}
			else
			{
				a.transform.position = b.transform.position;
				b.transform.position = otmp;
			}
		}

		public static void SwapActive(GameObject a, GameObject b)
		{
			bool aActive = a.activeSelf;
			a.SetActive(b.activeSelf);
			b.SetActive(aActive);
		}

		public static bool EqualsWithNull(string a, string b)
		{
			// Null and empty count as equal, so (null, "") gives true.
			if (string.IsNullOrEmpty(a)) return string.IsNullOrEmpty(b);

			return string.Equals(a, b);
		}

		public static T[] CopyOfRange<T>(T[] src, int start, int end)
		{
			// end is exclusive, so CopyOfRange(x, 2, 5) copies the 3 items at indexes 2, 3 and 4.
			int len = end - start;
			T[] dest = new T[len];
			Array.Copy(src, start, dest, 0, len);
			return dest;
		}

		public static float FMod(float a, float b)
		{
			// Floored modulo: the result takes the sign of b. FMod(-1, 3) = -1 - 3*Floor(-0.33) =
			// -1 + 3 = 2, where C#'s % gives -1.
			return a - b*Mathf.Floor(a/b);
		}

		public static int Mod(int a, int b)
		{
			// Goes through FMod to get floored behaviour, so Mod(-7, 3) gives 2.
			return (int) FMod(a, b);
		}

		public static double Lerpd(double a, double b, float alpha)
		{
			// alpha is not clamped, so values outside 0..1 extrapolate past a or b.
			return a*(1f - alpha) + b*alpha;
		}

		public static T EnumFromString<T>(string enumStr)
		{
			// Case-insensitive; throws on a null string or a name that is not defined.
			return (T) Enum.Parse(typeof (T), enumStr, ignoreCase: true);
		}

		public static T EnumFromStringSafe<T>(string enumStr)
		{
			T result;

			try
			{
				result = (T) Enum.Parse(typeof (T), enumStr, ignoreCase: true);
			}
			catch
			{
				// Falls back to the first value Enum.GetValues returns. First() throws if the enum
				// has no values.
				result = Enum.GetValues(typeof (T)).Cast<T>().First();
			}

			return result;
		}

		public static IEnumerable<T> GetValues<T>()
		{
			return Enum.GetValues(typeof (T)).Cast<T>();
		}

		internal static bool PathExists(string name)
		{
			return Directory.Exists(name) || File.Exists(name);
		}

		public static string CombinePaths(params string[] paths)
		{
			// Drops null and empty segments as well as repeated ones, so ("a", "", "b", "a") gives
			// "a/b". Slashes are not trimmed, so "a/" and "b" give "a//b".
			return string.Join("/", paths.Where(s => !string.IsNullOrEmpty(s)).Distinct().ToArray());
		}

		public static string CombineURL(params string[] paths)
		{
			return string.Join("/", paths.Where(s => !string.IsNullOrEmpty(s)).Distinct().ToArray());
		}

		public static string FileNameFromURL(string url)
		{
			var ex = Path.GetExtension(url);
			var fn = url;

			if (!string.IsNullOrEmpty(ex))
			{
				fn = fn.Substring(0, fn.Length - ex.Length);
			}

			fn = fn.Replace("://", "_").Replace(".", "_").Replace("/", "_").Replace(":", "_").Replace("&", "__").Replace("?", "__");

			if (string.IsNullOrEmpty(ex))
			{
				ex = ".png";
			}

			return fn += ex;
		}

		public static byte[] GetBytes(string str)
		{
			// Copies the raw UTF-16 chars at two bytes each, in machine byte order. GetString
			// reverses this.
			byte[] bytes = new byte[str.Length*2];
			Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
			return bytes;
		}


		public static string GetString(byte[] bytes)
		{
			// An odd byte count leaves the char buffer one byte short, and BlockCopy throws.
			char[] chars = new char[bytes.Length/2];
			Buffer.BlockCopy(bytes, 0, chars, 0, bytes.Length);
			return new string(chars);
		}

		public static long GetCurrentUnixTimestampMillis()
		{
			// The cast truncates fractional milliseconds toward zero.
			return (long) (DateTime.UtcNow - UnixEpoch).TotalMilliseconds;
		}

		public static DateTime DateTimeFromUnixTimestampMillis(long millis)
		{
			return UnixEpoch.AddMilliseconds(millis);
		}

		public static long GetCurrentUnixTimestampSeconds()
		{
			return (long) (DateTime.UtcNow - UnixEpoch).TotalSeconds;
		}

		public static DateTime DateTimeFromUnixTimestampSeconds(long seconds)
		{
			return UnixEpoch.AddSeconds(seconds);
		}

		public static Texture2D LoadTexture(byte[] data)
		{
			// The 4x4 size is only a placeholder; LoadImage resizes the texture to the decoded
			// image.
			Texture2D texture = new Texture2D(width: 4, height: 4, format: TextureFormat.ARGB32, mipmap: false);
			texture.LoadImage(data);
			return texture;
		}

		public static Texture2D LoadOrCastTexture(object data)
		{
			if (data == null) return null;

			// Byte arrays are decoded, textures pass through, and any other type gives null.
			if (data is byte[]) return LoadTexture((byte[]) data);

			if (data is Texture2D) return (Texture2D) data;

			return null;
		}

		public static byte[] ReadFromFile(string filename)
		{
			if (File.Exists(filename))
			{
				return File.ReadAllBytes(filename);
			}

			return null;
		}

		public static Hashtable ReadHashFromFile(string filename)
		{
			try
			{
				// Gives null for a missing, empty or unparseable file; any exception is logged.
				var text = ReadTextFromFile(filename);

				if (!String.IsNullOrEmpty(text))
				{
					return text.FromJSONString();
				}
			}
			catch (Exception e)
			{
				Debug.LogWarning(string.Format("Failed to read hash from file: {0}", e.ToString()));
			}

			return null;
		}

		public static string ReadTextFromFile(string filename)
		{
			try
			{
				if (File.Exists(filename))
				{
                    using (StreamReader inFile = File.OpenText(filename))
					{
						return inFile.ReadToEnd();
					}
				}
                else
                {
                    Debug.LogWarning(string.Format("Failed to read text from file that does not exist: {0}", filename));
                }
			}
			catch (Exception e)
			{
				Debug.LogWarning(string.Format("Failed to read text from file: {0}", e.ToString()));
			}
            return null;
		}

		public static void WriteToFile(string filename, byte[] bytes)
		{
			File.WriteAllBytes(filename, bytes);
		}

		public static void CopyTo(Stream input, Stream output)
		{
			// Copies in 32 KB chunks until Read returns 0. Neither stream is closed or rewound.
			byte[] buffer = new byte[32*1024];
			int read;
			while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
			{
				output.Write(buffer, 0, read);
			}
		}


		public static bool WriteToFile(string filename, Hashtable hash)
		{
			return WriteToFile(filename, hash.ToJSONString());
		}

		public static bool WriteToFile(string filename, string text)
		{
			try
			{
				// append: false overwrites the file. WriteLine adds a trailing line terminator
				// after the text.
				using (var outfile = new StreamWriter(filename, append: false))
				{
					outfile.WriteLine(text);
					return true;
				}
			}
			catch (Exception e)
			{
				Debug.LogWarning(string.Format("Failed to write text to file: {0}", e.ToString()));
				return false;
			}
		}

		public static void OpenAppPage()
		{
			OpenAppStore(Locales.Instance.Get("game.Android.AppId"));
		}

		public static void OpenAppStore(string id)
		{
			// hl carries the current locale code so the store page opens in the player's language.
			Application.OpenURL(string.Format("market://details?id={0}&hl={1}", id, Locales.Instance.LocaleCode));
		}

		public static string EscapeURL(string URL)
		{
			return  WWW.EscapeURL(URL).Replace("+", "%20");
		}

		public static void OpenMail(string sendTo, string subject, string body)
		{
			Application.OpenURL(String.Format("mailto:{0}?subject={1}&body={2}", sendTo, EscapeURL(subject), EscapeURL(body)));
		}

        public static void SendSupportMail(string issue, string subject, string body)
		{
			var sendTo = String.Empty;
			// Uses a fixed fallback address when the locale has no Support.Mail entry.
			if (!Locales.Instance.TryGet("Support.Mail", out sendTo)) sendTo = "support@game-support.example";

			// The subject format receives, in order: platform, game name, game id, version label,
			// environment, issue and subject. The body format receives player name, player id and
			// body.
			OpenMail(
				sendTo,
				Locales.Instance.Get("Support.Mail.Subject", ProjectSettings.GetPlatformSettings().Platform.ToString(), ProjectSettings.GetGameName(), ProjectSettings.GetGameId(), GameClient.Instance.GameVersionLabel, GameController.Instance.Env, issue, subject),
				Locales.Instance.Get("Support.Mail.Body", GameClient.Instance.GetPlayerName(), GameClient.Instance.GetPlayerTalsavikId(), body)
				);
		}

		public static void SendPurchaseValidationFailedSupportMail(StoreController.PaymentReceipt receipt)
		{
			// Wraps the single receipt so it goes through the list overload.
			var receipts = new List<StoreController.PaymentReceipt>();
			receipts.Add(receipt);
			SendPurchaseValidationFailedSupportMail(receipts);
		}
		public static void SendPurchaseValidationFailedSupportMail(List<StoreController.PaymentReceipt> receipts)
		{
			// A null or empty list sends no mail.
			if (receipts == null || receipts.Count == 0) return;

			var body = new System.Text.StringBuilder();
			// Adds one localized line per receipt (Id, LastError, raw receipt), so all failures go
			// into one mail.
			foreach (var receipt in receipts)
			{
				body.AppendLine(Locales.Instance.Get("Support.Mail.ValidationFailed.Body", receipt.Id, receipt.LastError, receipt.Receipt));
			}

			Utils.SendSupportMail(
				SUPPORT_ISSUE_PURCHASE_VALIDATION_FAILED,
				Locales.Instance.Get("Support.Mail.ValidationFailed.Subject"),
				body.ToString()
			);
		}
	}
}
