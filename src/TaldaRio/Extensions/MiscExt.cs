/*
 * Collects static extension methods used across the game: null-tolerant audio queries, string
 * escaping, wildcard and URL building, list and array conversions through Convert.ChangeType,
 * Hashtable readers, JSON round trips, GameObject hierarchy walks for sorting layers, orders,
 * layers and renderers, hex colors, delegate membership checks, range and NaN tests, and
 * locale-aware number formatting. Most methods stand alone. The typed Hashtable getters funnel
 * into Get<T>, where a failed conversion is logged and replaced by the caller's default, and
 * GetColor and GetList<T> build on GetList and To<T>. Many list and array helpers change their
 * argument in place and return the same instance for chaining, while RemoveDuplicates and
 * RemoveEmpty build new lists. The recursive GameObject helpers handle the object first, then each
 * child transform depth-first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text.RegularExpressions;
using System.Text;
using System.Globalization;

namespace TaldaRio.Extensions
{
	public static class MiscExt 
	{
		#region AudioSource extensions
		
		/// <summary>
		/// Returns false for a null source, and the catch reports any exception thrown while
		/// reading isPlaying as false too.
		/// </summary>
		public static bool isPlayingSafe(this AudioSource audio)
		{
			try
			{
				return audio != null?audio.isPlaying:false;
			}
			catch 
			{
				return false;
			}
		}
		
		/// <summary>
		/// True only means Utils.Destroy returned without throwing; an exception from it is
		/// swallowed and reported as false.
		/// </summary>
		public static bool DestroySafe(this AudioSource audio)
		{
			try
			{
				Utils.Destroy(audio);
				return true;
			}
			catch 
			{
				return false;
			}
		}
		
		/// <summary>
		/// Playback progress as a fraction of clip length: at time 1.5 s in a 6 s clip it returns
		/// 0.25. A null source, a source that is not playing, or one with no clip gives 0;
		/// isPlayingSafe tolerates null, and the &amp;&amp; stops before clip is read.
		/// </summary>
		public static float NormalizedTime( this AudioSource audio )
		{
			if ( audio.isPlayingSafe() && audio.clip != null )
			{
				return audio.time / audio.clip.length;
			}
			
			return 0.0f;
		}
		
		#endregion
			
		#region string extensions
		
		/// <summary>
		/// Escapes the characters a C-style string literal needs: quote, backslash, NUL and the
		/// control characters become two-character sequences, and all others are copied. For
		/// example, say "hi" followed by a newline becomes say \"hi\"\n. Single quotes are not
		/// escaped, and the builder capacity is only an initial size.
		/// </summary>
		public static string DoubleQuoteEscaped(this string s)
		{
			var sb = new System.Text.StringBuilder(s.Length);
			foreach (var c in s)
				switch (c) {
				case '\"': sb.Append("\\\""); break;
				case '\0': sb.Append("\\0"); break;
				case '\\': sb.Append("\\\\"); break;
				case '\a': sb.Append("\\a"); break;
				case '\b': sb.Append("\\b"); break;
				case '\f': sb.Append("\\f"); break;
				case '\n': sb.Append("\\n"); break;
				case '\r': sb.Append("\\r"); break;
				case '\t': sb.Append("\\t"); break;
				case '\v': sb.Append("\\v"); break;
				default: sb.Append(c); break;
				}
			return sb.ToString();
		}
		
		/// <summary>
		/// Regex.Escape runs first so every other metacharacter stays literal, then the escaped \*
		/// and \? are turned back into .* and . and the result is anchored. For example, img_?.png
		/// becomes ^img_.\.png$. Null or empty input returns an empty string rather than an
		/// anchored pattern.
		/// </summary>
		public static string WildcardToRegex(this string pattern) 
		{
			if (string.IsNullOrEmpty(pattern)) return string.Empty;
			return "^" + Regex.Escape(pattern).
				Replace("\\*", ".*").
					Replace("\\?", ".") + "$";
		}

		/// <summary>
		/// Uses the current culture's casing rules, so results can differ between devices with
		/// different culture settings.
		/// </summary>
		public static string ToTitleCase(this string input)
		{
			return System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(input);
		}

		/// <summary>
		/// Unlike To&lt;T&gt;, there is no catch here, so a failed conversion throws to the caller.
		/// </summary>
		public static T ConvertValue<T>(string value)
		{
			return (T)Convert.ChangeType(value, typeof(T));
		}
		
		#endregion

		#region Generic Type extensions

		/// <summary>
		/// Lowercases in place with invariant rules and returns the same array; a null element
		/// throws.
		/// </summary>
		public static string[] ToLower(this string[] a){
			for(int i=0;i<a.Length;i++){
				a[i] = a[i].ToLowerInvariant();
			}
			return a;
		}

		public static List<string> ToLower(this List<string> l){
			for(int i=0;i<l.Count;i++){
				l[i] = l[i].ToLowerInvariant();
			}
			return l;
		}

		public static StringBuilder AppendLineFormat(this StringBuilder sb, string fmt, params object[] args)
		{
			return sb.AppendFormat(fmt, args).AppendLine();
		}
		
		/// <summary>
		/// Changes the list in place; ["a","b"] with prefix "x/" becomes ["x/a","x/b"].
		/// </summary>
		public static List<String> AppendPrefix(this List<string> l, string prefix){
			for(int i=0;i<l.Count;i++){
				l[i] = prefix+l[i];
			}
			return l;
		}
		
		/// <summary>
		/// Converts element by element. The first failure logs a warning and returns null,
		/// discarding any items already converted, so callers must test for null. Numeric widening
		/// and narrowing go through Convert, so a boxed double 2.0 read from JSON becomes int 2.
		/// </summary>
		public static List<T> To<T>(this ArrayList arrayList)
		{
			List<T> items = new List<T>();
			for (int i = 0; i < arrayList.Count; i++)
			{
				try
				{
					items.Add((T)Convert.ChangeType(arrayList[i], typeof(T)));
				}
				catch(Exception err)
				{
					Debug.LogWarning(err);
					return null;
				}
			}
			return items;
		}
		
		/// <summary>
		/// The target type comes first and cannot be inferred, so calls spell both arguments, as in
		/// To&lt;int,string&gt;(list) to turn strings into ints. Failure returns null, as in the
		/// ArrayList overload.
		/// </summary>
		public static List<T> To<T,T2>(this List<T2> l){
			List<T> lt = new List<T>();
			for (int i = 0; i < l.Count; i++)
			{
				try
				{
					lt.Add((T)Convert.ChangeType(l[i], typeof(T)));
				}
				catch(Exception err)
				{
					Debug.LogWarning(err);
					return null;
				}
			}
			return lt;
		}
		
		/// <summary>
		/// The type argument order is the reverse of the List overload: T is the array's element
		/// type and T2 is the target.
		/// </summary>
		public static List<T2> To<T,T2>(this T[] l){
			List<T2> lt = new List<T2>();
			for (int i = 0; i < l.Length; i++)
			{
				try
				{
					lt.Add((T2)Convert.ChangeType(l[i], typeof(T2)));
				}
				catch(Exception err)
				{
					Debug.LogWarning(err);
					return null;
				}
			}
			return lt;
		}
		
		public static float Sum(this float[] l){
			float f = 0.0f;
			for(int i=0;i<l.Length;i++){
				f += l[i];
			}
			return f;
		}
		
		/// <summary>
		/// Plain accumulation in the default unchecked context, so an int total past int.MaxValue
		/// wraps around.
		/// </summary>
		public static int Sum(this int[] l){
			int f = 0;
			for(int i=0;i<l.Length;i++){
				f += l[i];
			}
			return f;
		}
		
		/// <summary>
		/// Appends times copies of the current contents: [a,b] with times 2 becomes [a,b,a,b,a,b].
		/// The snapshot of the whole list is taken before appending so items just added are not
		/// copied again. A times of 0 or less returns the list unchanged.
		/// </summary>
		public static List<T> DuplicateItems<T>(this List<T> l, int times){
			if(times<=0) return l;
			List<T> copyL = l.GetRange(0,Mathf.CeilToInt(l.Count));
			while(times>0){
				times--;
				l.AddRange(copyL);
			}
			return l;
		}

		public static T GetLastOrDefault<T>(this List<T> l){
			// On an empty list this returns default(T), which for value types cannot be told apart
			// from a stored default; a null list throws.
			return (l.Count > 0)?(l[l.Count-1]):(default(T));
		}

		public static T GetFirstOrDefault<T>(this List<T> l){
			return (l.Count > 0)?(l[0]):(default(T));
		}

		/// <summary>
		/// Uses the list's default equality with a linear scan, so each call costs O(n).
		/// </summary>
		public static bool AddUnique<T>(this List<T> l, T item)
		{
			if(!l.Contains(item))
			{
				l.Add(item);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Builds a new list keeping the first occurrence of each item in its original order,
		/// through AddUnique, so it is O(n²). With removeEmpty, nulls are dropped; for non-nullable
		/// value types the null test never excludes anything. A null input yields an empty list.
		/// </summary>
		public static List<T> RemoveDuplicates<T>(this List<T> l, bool removeEmpty = true)
		{
			List<T> list = new List<T>();
			if(l != null)
				foreach(T item in l)
					if(!removeEmpty || item != null)
						list.AddUnique<T>(item);

			return list;
		}
		
		public static List<T> RemoveEmpty<T>(this List<T> l)
		{
			List<T> list = new List<T>();
			if(l != null)
				foreach(T item in l)
					if(item != null)
						list.Add(item);
			
			return list;
		}

		/// <summary>
		/// Copies every entry of other into h, overwriting matching keys; h itself is changed and
		/// returned.
		/// </summary>
		public static Hashtable Merge(this Hashtable h, Hashtable other){
			foreach(DictionaryEntry e in other){
				h[e.Key] = e.Value;
			}
			return h;
		}
		
		/// <summary>
		/// Both keys must exist, or the first indexer read throws KeyNotFoundException before
		/// anything is changed.
		/// </summary>
		public static Dictionary<TKey,TValue> Swap<TKey,TValue>(this Dictionary<TKey,TValue> d, TKey a, TKey b){
			TValue v = d[a];
			d[a] = d[b];
			d[b] = v;
			return d;
		}
		
		#endregion
		
		#region Hashtable extensions
		
		/// <summary>
		/// Linear scan over all entries. Keys that are not strings become null through as and never
		/// match. The key argument must not be null, because EqualsIgnoreCase is called on it.
		/// </summary>
		public static bool ContainsKeyIgnoreCase(this Hashtable h, string key)
		{
			foreach (DictionaryEntry e in h)
			{
				if (key.EqualsIgnoreCase(e.Key as string))
					return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// A key that is present returns its stored value even when that value is null; only a null
		/// table or a missing key give defaultValue.
		/// </summary>
		public static object Get(this Hashtable h, string key, object defaultValue)
		{
			if(h != null && h.ContainsKey(key)){
				return h[key];
			}else{
				return defaultValue;
			}
		}
		
		/// <summary>
		/// Converts through Convert.ChangeType, so a long or double from JSON can be read as int. A
		/// failed conversion, including a stored null read as a value type, is logged and gives
		/// defaultValue. A stored null read as a reference type comes back as null, not the
		/// default.
		/// </summary>
		public static T Get<T>(this Hashtable h, string key, T defaultValue){
			try{
				if(h != null && h.ContainsKey(key)){
					return (T)Convert.ChangeType(h[key],typeof(T));
				}
			}catch(Exception err){
				Debug.Log(string.Format("Failed to get key '{0}' from hash with error: {1}",key,err));
			}
			return defaultValue;
		}
		
		public static EnumType GetEnum<EnumType>(this Hashtable h, string key, EnumType defaultValue){
			// Reads the entry as an int, with the default enum's underlying number as the
			// fallback, then maps it back through ToEnum. A numeric string such as "2" converts,
			// but an enum name string fails the int conversion and yields the default.
			return h.Get(key, Convert.ToInt32(defaultValue)).ToEnum<EnumType>();
		}

		/// <summary>
		/// The full form uses Type.ToString with '+' for nested types replaced by '.', so value
		/// Fast of enum Mode nested in class Game in namespace TaldaRio becomes
		/// "taldario.game.mode.fast" with the default flags.
		/// </summary>
		public static string Name(this Enum e, bool fullName = true, bool toLower = true){
			Type type = e.GetType();
			string name = (!fullName)?(Enum.GetName(type, e)):(string.Format("{0}.{1}", type.ToString().Replace('+','.'),Enum.GetName(type, e)));
			return (toLower)?(name.ToLowerInvariant()):(name);
		}
		
		/// <summary>
		/// Produces names in the same format as Name, so an entry here compares equal to Name(e)
		/// called with the same flags. Enum.GetNames orders them by underlying value.
		/// </summary>
		public static string[] EnumNames(this Type type, bool fullName = true,
		                                 bool toLower = true){
			string[] names = Enum.GetNames(type);
			string enumType = type.ToString().Replace('+','.');
			for(int i=0;i<names.Length;i++){
				if(fullName){
					names[i] = string.Format("{0}.{1}",enumType,names[i]);
				}
				if(toLower){
					names[i] = names[i].ToLowerInvariant();
				}
			}
			return names;
		}
		
		public static int GetInt(this Hashtable h, string key, int defaultValue)
		{
			// Binds to Get<T> with T as int, since an exact generic match beats the object
			// overload, so stored numbers of other types are converted. GetBool, GetHash and
			// GetString below bind the same way.
			return h.Get(key, defaultValue);
		}
		
		public static bool GetBool(this Hashtable h, string key, bool defaultValue)
		{
			return h.Get(key, defaultValue);
		}
		
		public static Hashtable GetHash(this Hashtable h, string key, Hashtable defaultValue)
		{
			return h.Get(key, defaultValue);
		}
		
		public static string GetString(this Hashtable h, string key, string defaultValue)
		{
			return h.Get(key, defaultValue);
		}
		
		/// <summary>
		/// A string entry is parsed as hex, as in "FF8000". Otherwise a 3- or 4-element list of
		/// bytes is used, so [255,128,0] gives opaque orange with alpha 255. A list entry is first
		/// tried as a string; that attempt fails and is logged inside Get&lt;T&gt; before the list
		/// path runs. Numbers outside 0 to 255 fail To&lt;T&gt; and fall back to defaultValue.
		/// </summary>
		public static Color GetColor(this Hashtable h, string key, Color defaultValue){
			string hexColor = h.Get<string>(key,null);
			if(!string.IsNullOrEmpty(hexColor)){
				return hexColor.HexToColor(defaultValue);
			}else{
				List<byte> bComps = h.GetList<byte>(key,null);
				if(bComps != null && (bComps.Count == 3 || bComps.Count == 4)){
					return new Color32(bComps[0],bComps[1],bComps[2],(bComps.Count == 4)?(bComps[3]):((byte)255));
				}
			}
			return defaultValue;
		}
		
		public static ArrayList GetList(this Hashtable h, string key, ArrayList defaultValue)
		{
			try
			{
				// Binds to Get<ArrayList>, so a stored value of another type fails the conversion
				// inside Get<T>, is logged there, and gives defaultValue.
				return (ArrayList)h.Get(key, defaultValue);
			}
			catch(InvalidCastException)
			{
				return defaultValue;
			}
		}
		
		/// <summary>
		/// An ArrayList entry, as JSON parsing produces, is converted item by item, and any failed
		/// item yields defaultValue. Without an ArrayList, the stored object is returned only if it
		/// already is a List&lt;T&gt;, otherwise null.
		/// </summary>
		public static List<T> GetList<T>(this Hashtable h, string key, List<T> defaultValue)
		{
			ArrayList al = h.GetList(key, null);
			if(al != null)
			{
				List<T> list = al.To<T>();
				return list == null ? defaultValue : list;
			}
			return h.Get(key,null) as List<T>;
		}

		/// <summary>
		/// Any exception thrown by ToEnum for one element makes the whole result null rather than a
		/// partial list.
		/// </summary>
		public static List<EnumType> ToEnumList<EnumType>(this List<int> list)
		{
			List<EnumType> enums = new List<EnumType>();
			for(int i=0;i<list.Count;i++)
			{
				try
				{
					enums.Add(list[i].ToEnum<EnumType>());
				}
				catch
				{
					return null;
				}
			}
			return enums;
		}
		#endregion
		
		#region Vector2 extensions
		
		public static Vector2 Direction(this Vector2 point, Vector2 other){
			// Unit vector from point toward other; when the points coincide, Unity's normalized
			// gives the zero vector.
			return (other - point).normalized;
		}

		public static Vector3 Scaled(this Vector3 v, Vector3 scale){
			return Vector3.Scale(v, scale);
		}

		public static string RemoveDiacritics(this string s){
			StringBuilder r = new StringBuilder();
			for(int i=0;i<s.Length;i++){
				// Maps each character through the char extension RemoveDiacritic and concatenates
				// the results.
				r.Append(s[i].RemoveDiacritic());
			}
			return r.ToString();
		}
		
		#endregion
		
		#region Generic string extensions
		
		public static bool EqualsIgnoreCase(this string s, string other)
		{
			// Invariant-culture comparison ignoring case. A null s throws, and a null other gives
			// false.
			return s.Equals(other, StringComparison.InvariantCultureIgnoreCase);
		}
		
		/// <summary>
		/// True as soon as any suffix matches. The inner call binds to the string instance method,
		/// not to this extension, because instance methods take precedence. An empty array gives
		/// false.
		/// </summary>
		public static bool EndsWith(this string s, string[] suffixes,
		                            StringComparison comparisionType = StringComparison.InvariantCultureIgnoreCase)
		{
			foreach(string suffix in suffixes)
			{
				if(s.EndsWith(suffix, comparisionType))
					return true;
			}
			return false;
		}
		
		/// <summary>
		/// Unlike the EndsWith overload, string.Contains is ordinal and case-sensitive here.
		/// </summary>
		public static bool Contains(this string s, string[] matches)
		{
			foreach (string match in matches)
				if (s.Contains(match))
					return true;
			return false;
		}
		
		/// <summary>
		/// A count of zero or less gives an empty string, so "ab".Repeat(3) is "ababab" and
		/// "ab".Repeat(-1) is "".
		/// </summary>
		public static string Repeat(this string s, int n)
		{
			StringBuilder b = new StringBuilder();
			while(n > 0)
			{
				b.Append(s);
				--n;
			}
			return b.ToString();
		}
		
		public static string Repeat(this char c, int n)
		{
			// new string(c, n) throws ArgumentOutOfRangeException for negative n, unlike the
			// string overload, which returns empty.
			return new string(c, n);
		}
		
		/// <summary>
		/// Left defaults to the first occurrence and Right to the last: for "a?b?c" with "?", Left
		/// gives "a" and Right gives "c". When the token is absent, Left returns the whole string
		/// and Right returns an empty string.
		/// </summary>
		public static string Left(this string s, string token, bool last = false)
		{
			int index = (!last)?(s.IndexOf(token)):(s.LastIndexOf(token));
			return (index == -1)?(s):(s.Substring(0,index));
		}
		
		public static string Right(this string s, string token, bool last = true)
		{
			int index = (!last)?(s.IndexOf(token)):(s.LastIndexOf(token));
			return (index == -1)?(string.Empty):(s.Substring(index + token.Length));
		}
		
		public static string Join(this List<string> sl, string delimited)
		{
			string r = string.Empty;
			// An empty list gives an empty string, and a single element is returned as stored,
			// including null.
			if(sl.Count > 0)
			{
				if(sl.Count == 1)
				{
					r = sl[0];
				}
				else
				{
					r = string.Join(delimited, sl.ToArray()).Substring(0);
				}
			}
			return r;
		}
		
		public static Dictionary<string,string> ParseAsParams(this string s)
		{
			Dictionary<string,string> p = new Dictionary<string, string>();
			// Turning '?' into '&' lets a full URL or a bare query split the same way; the part
			// before the query has no '=' and is dropped. Pieces without exactly one '=' are also
			// skipped, as in "flag" or "a=b=c". A repeated key makes Dictionary.Add throw
			// ArgumentException.
			string[] comps = s.Replace('?','&').Split('&');
			foreach(var c in comps)
			{
				if(string.IsNullOrEmpty(c)) continue;
				string[] kV = c.Split('=');
				if(kV.Length == 2)
				{
					// Keys and values are kept as the query has them (already escaped), so BuildURL
					// can merge them with the escaped urlParams in one dictionary.
					p.Add(kV[0],kV[1]);
				}
			}
			return p;
		}
		
		public static string ToUrl(this Dictionary<string,string> dict)
		{
			// Joins key=value pairs with '&' in dictionary enumeration order, with no escaping. An
			// empty dictionary gives an empty string.
			if(dict.Count > 0){
				StringBuilder sb = new StringBuilder();
				int an = 0;
				foreach(var p in dict){
					if(an!=0) sb.Append("&");
					sb.AppendFormat("{0}={1}",p.Key,p.Value);
					an++;
				}
				return sb.ToString();
			}
			return string.Empty;
		}

		public static string BuildURL(this string url, Dictionary<string,string> urlParams = null)
		{
			string urlHost = url.Left("?");
			string urlQuery = url.Right("?");
			var parts = (string.IsNullOrEmpty(urlQuery)?
			                  (new Dictionary<string, string>()):(urlQuery.ParseAsParams()));
			
			if(urlParams != null && urlParams.Count > 0)
			{
				foreach(var p in urlParams)
				{
					string key = WWW.EscapeURL(p.Key);
					if(!string.IsNullOrEmpty(key))
					{
						parts[key] = WWW.EscapeURL(p.Value);
					}
				}
			}
			
			if(parts.Count > 0){
				StringBuilder sb = new StringBuilder();
				sb.AppendFormat("{0}?", urlHost);
				int an = 0;
				foreach(var p in parts){
					if(an!=0) sb.Append("&");
					sb.AppendFormat("{0}={1}",p.Key,p.Value);
					an++;
				}
				urlHost = sb.ToString();
			}
			return urlHost;
		}

		public static string ToHTTP(this string url){
			if(url.StartsWith("https", StringComparison.InvariantCultureIgnoreCase)){
				return string.Format("http{0}",url.Substring(5));
			}
			return url;
		}

		public static string ToHTTPS(this string url){
			if(url.StartsWith("http", StringComparison.InvariantCultureIgnoreCase) && !url.StartsWith("https", StringComparison.InvariantCultureIgnoreCase)){
				return string.Format("https{0}",url.Substring(4));
			}
			return url;
		}
		#endregion
		
		#region Hashtable JSON extensions
		
		/// <summary>
		/// Convenience method to get a Hashtable from encoded JSON data
		/// </summary>
		public static Hashtable FromJSONByteArray(this byte[] data){
			// Decodes the bytes as UTF-8, then parses the text through FromJSONString.
			return Encoding.UTF8.GetString(data).FromJSONString();
		}
		
		/// <summary>
		/// Convenience method to get a Hashtable from encoded JSON data
		/// </summary>
		public static Hashtable FromJSONString(this string s){
			return XUPorterJSON.MiniJsonExtensions.hashtableFromJson(s);
		}
		
		public static ArrayList ArrayFromJSONString(this string s){
			return XUPorterJSON.MiniJsonExtensions.arrayListFromJson(s);
		}
		
		/// <summary>
		/// Convenience method to encode JSON data
		/// </summary>
		public static byte[] ToJSONByteArray(this string s){
			return Encoding.UTF8.GetBytes(s);
		}
		
		/// <summary>
		/// Convenience method to encode JSON data
		/// </summary>
		public static byte[] ToJSONByteArray(this Hashtable h){
			// Mirror of FromJSONByteArray: encodes the table to JSON text, then to UTF-8 bytes.
			return ToJSONByteArray(ToJSONString(h));
		}
		
		public static string ToJSONString(this Hashtable h){
			return XUPorterJSON.MiniJSON.jsonEncode(h);
		}
		
		#endregion

		#region GameObject extension methods
		
		/// <summary>
		/// Gets the hierarchical path.
		/// </summary>
		/// <returns>The hierarchical path.</returns>
		/// <param name="obj">Object.</param>
		public static string GetGameObjectPath(this GameObject obj) {
			// Walks from the object up to its root, prepending each name, so a leaf under Root and
			// Child gives "/Root/Child/Leaf".
			string path = "/" + obj.name;
			while (obj.transform.parent != null) {
				obj = obj.transform.parent.gameObject;
				path = "/" + obj.name + path;
			}
			return path;
		}
		
		/// <summary>
		/// Get the first component if the game object has one, else adds it
		/// </summary>
		public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component
		{
			var c = gameObject.GetComponent<T>();
			if(c == null) c = gameObject.AddComponent<T>();
			return c;
		}

		public static bool InCamera(this GameObject gameObject)
		{
			// False when there is no current scene or main camera. Otherwise the object's maximum
			// bounds rectangle is tested for overlap with the camera's ScreenExtents.
			var scene = GameController.GetCurrentScene();
			if(scene != null && scene.MainCamera != null){
				return scene.MainCamera.ScreenExtents.Overlaps(gameObject.GetBoundsAsRect());
			}
			return false;
		}

		public static Rect GetBoundsAsRect(this GameObject gameObject, bool max = true){
			return gameObject.transform.GetBoundsAsRect(max);
		}
		
		public static Bounds GetMaxBounds(this GameObject gameObject)
		{
			return gameObject.transform.GetMaxBounds();
		}
		
		public static Bounds GetBounds(this GameObject gameObject)
		{
			return gameObject.transform.GetBounds();
		}
		
		public static bool IsVisible(this GameObject gameObject)
		{
			// An object with a renderer is judged by that renderer alone, and its children are not
			// checked. Only renderer-less objects search their children depth-first for any
			// visible renderer.
			if (gameObject.renderer)
			{
				return gameObject.renderer.isVisible;
			}
			
			foreach (Transform child in gameObject.transform)
			{
				if (child.gameObject.IsVisible())
				{
					return true;
				}
			}
			
			return false;
		}
		
		public static bool IsActive(this GameObject gameObject)
		{
			return gameObject.activeSelf;
		}
		
		public static Vector2 GetSize(this GameObject gameObject)
		{
			// bounds.size is a Vector3, and the conditional is converted to Vector2, so depth is
			// dropped.
			return gameObject.renderer == null ? Vector3.zero : gameObject.renderer.bounds.size;
		}
		
		public static string GetSortingLayer(this GameObject gameObject)
		{
			return gameObject.renderer == null ? string.Empty : gameObject.renderer.sortingLayerName;
		}
		
		/// <summary>
		/// Sets the sorting layer for renderers on the object
		/// </summary>
		public static void SetSortingLayer(this GameObject gameObject, string layer)
		{
			if (gameObject.renderer != null)
			{
				gameObject.renderer.sortingLayerName = layer;
			}
		}
		
		public static void SetSortingLayerRecursively(this GameObject gameObject, string layer)
		{
			// Objects without a renderer are left unchanged, but their children are still visited.
			gameObject.SetSortingLayer(layer);
			foreach (Transform child in gameObject.transform)
			{
				child.gameObject.SetSortingLayerRecursively(layer);
			}
		}
		
		/// <summary>
		/// Sets the layer on the object and all its children
		/// </summary>
		public static void SetLayerRecursively(this GameObject gameObject, int layer)
		{
			gameObject.layer = layer;

			foreach (Transform child in gameObject.transform)
			{
				child.gameObject.SetLayerRecursively(layer);
			}
		}

		public static void SetLayerRecursively(this GameObject gameObject, string layer)
		{
			// The layer name is resolved once with LayerMask.NameToLayer, and that number is
			// applied to the whole hierarchy.
			gameObject.SetLayerRecursively(LayerMask.NameToLayer(layer));
		}

		public static string GetParentSortingLayer(this GameObject gameObject)
		{
			// GetComponentsInParent includes the object itself, so its own renderer is skipped by
			// the test below. The first other renderer whose object has a sprite or text-mesh
			// component gives the layer, and "UI" is the result when there is none.
			var renderers = gameObject.GetComponentsInParent<Renderer>();
			for(int i=0;i<renderers.Length;i++)
			{
				if(renderers[i].gameObject != gameObject &&
				   (renderers[i].gameObject.GetComponent<tk2dBaseSprite>() != null ||
				    renderers[i].gameObject.GetComponent<tk2dTextMesh>() != null)){
					return renderers[i].sortingLayerName;
				}
			}
			return "UI";
		}
		
		public static int GetParentSortingOrder(this GameObject gameObject)
		{
			var renderers = gameObject.GetComponentsInParent<Renderer>();
			for(int i=0;i<renderers.Length;i++)
			{
				if(renderers[i].gameObject != gameObject &&
				   (renderers[i].gameObject.GetComponent<tk2dBaseSprite>() != null ||
				    renderers[i].gameObject.GetComponent<tk2dTextMesh>() != null)){
					return renderers[i].sortingOrder;
				}
			}
			// A result of -1 means no qualifying ancestor renderer was found.
			return -1;
		}
		
		public static int GetLowestSortingOrderInChildren(this GameObject gameObject)
		{
			// Starts from the object's own order, which is 0 without a renderer. Recursion only
			// enters children that have a renderer, so a renderer-less child hides its whole
			// subtree. For example, a root at 5 with a child at 2 and a grandchild at -3 gives -3.
			int minOrder = gameObject.GetSortingOrder();
			foreach (Transform child in gameObject.transform)
			{
				if(child.gameObject.renderer != null)
				{
					int t = child.gameObject.GetLowestSortingOrderInChildren();
					if(t < minOrder) minOrder = t;
				}
			}
			return minOrder;
		}
		
		/// <summary>
		/// Same walk as the lowest-order search, keeping the maximum, with the same rule that
		/// renderer-less children are not descended into.
		/// </summary>
		public static int GetHighestSortingOrderInChildren(this GameObject gameObject)
		{
			int maxOrder = gameObject.GetSortingOrder();
			foreach (Transform child in gameObject.transform)
			{
				if(child.gameObject.renderer != null)
				{
					int t = child.gameObject.GetHighestSortingOrderInChildren();
					if(t > maxOrder) maxOrder = t;
				}
			}
			return maxOrder;
		}
		
		public static int GetSortingOrder(this GameObject gameObject)
		{
			// An object without a renderer reports 0, which cannot be told apart from a real order
			// of 0.
			return (gameObject.renderer != null)?(gameObject.renderer.sortingOrder):(0);
		}
		
		public static void SetSortingOrder(this GameObject gameObject, int newOrder)
		{
			if (gameObject.renderer != null)
			{
				gameObject.renderer.sortingOrder = newOrder;
			}
		}
		
		/// <summary>
		/// Changes the sorting order for objects in this objects hierarchy to the
		/// same newOrder value
		/// </summary>
		public static void SetSortingOrderRecursively(this GameObject gameObject, int newOrder)
		{
			gameObject.SetSortingOrder(newOrder);
			foreach (Transform child in gameObject.transform)
			{
				child.gameObject.SetSortingOrderRecursively(newOrder);
			}
		}

		public static void IncSortingOrder(this GameObject gameObject, int increment,
		                                   Func<Renderer,bool> isValidRenderer = null)
		{
			// A null filter accepts every renderer; otherwise only renderers the filter approves
			// are shifted.
			if (gameObject.renderer != null)
			{
				if(isValidRenderer == null || isValidRenderer(gameObject.renderer))
				{
					gameObject.renderer.sortingOrder += increment;
				}
			}
		}
		
		/// <summary>
		/// Applies the same increment and filter to every descendant, so relative order is kept:
		/// orders 1 and 2 with increment 10 become 11 and 12.
		/// </summary>
		public static void IncSortingOrderRecursively(this GameObject gameObject, int increment,
		                                              Func<Renderer,bool> isValidRenderer = null)
		{
			gameObject.IncSortingOrder(increment, isValidRenderer);
			foreach (Transform child in gameObject.transform)
			{
				child.gameObject.IncSortingOrderRecursively(increment, isValidRenderer);
			}
		}

		public static void EnableCollisionRecursively(this GameObject gameObject,bool enabled)
		{
			// GetComponentsInChildren includes the object itself but skips inactive children.
			var cols = gameObject.GetComponentsInChildren<Collider>();
			foreach(var c in cols) c.enabled = enabled;
		}
		
		/// <summary>
		/// Builds a 32-bit mask in which bit i is set when collisions between the layer and layer i
		/// are not ignored; a layer of -1 means the object's own layer. For example, a layer that
		/// ignores only layer 2 gives every bit but bit 2, which is -5 because bit 31 is set.
		/// </summary>
		public static int GetCollisionMask(this GameObject gameObject,int layer = -1)
		{
			if(layer == -1) layer = gameObject.layer;
			int mask = 0;
			for(int i=0;i<32;i++)
			{
				mask |= ((Physics.GetIgnoreLayerCollision(layer, i)) ? (0) : (1)) << (i & 31);
			}
			return mask;
		}
		
		public static void EnableRendererRecursively(this GameObject gameObject,bool enabled)
		{
			var cols = gameObject.GetComponentsInChildren<Renderer>();
			foreach(var c in cols) c.enabled = enabled;
		}
		#endregion
		
		#region Color extension methods
		
		public static Color WithAlpha(this Color color, float alpha)
		{
			return new Color(color.r, color.g, color.b, alpha);
		}
		
		/// <summary>
		/// Writes uppercase RRGGBB and drops alpha, so Color32(255,128,0,a) gives "FF8000", the
		/// form HexToColor reads back.
		/// </summary>
		public static string ColorToHex(this Color32 color){
			return color.r.ToString("X2") +
				color.g.ToString("X2") +
					color.b.ToString("X2");
		}

		/// <summary>
		/// Reads "RRGGBB" or "RRGGBBAA" with no leading '#'. Only a length of exactly 8 reads
		/// alpha, and other lengths of at least 6 use 255. For example, "FF800080" gives
		/// (255,128,0,128). A leading '#', a non-hex digit or a string shorter than 6 logs a
		/// warning and returns defaultColor.
		/// </summary>
		public static Color32 HexToColor(this string hex, Color32 defaultColor){
			try{
			byte r = byte.Parse(hex.Substring(0,2),System.Globalization.NumberStyles.HexNumber);
			byte g = byte.Parse(hex.Substring(2,2),System.Globalization.NumberStyles.HexNumber);
			byte b = byte.Parse(hex.Substring(4,2),System.Globalization.NumberStyles.HexNumber);
			byte a = (hex.Length == 8) ? (byte.Parse(hex.Substring(6,2),System.Globalization.NumberStyles.HexNumber)) : ((byte)255);
			return new Color32(r,g,b,a);
			}catch(Exception err){
				Debug.LogWarning(string.Format("Failed to convert hex string {0} to color: {1}", hex, err));
			}
			return defaultColor;
		}
		
		#endregion

		#region Delegate extensions

		/// <summary>
		/// Delegate equality compares target and method, so a delegate newly built from the same
		/// method on the same object counts as registered. A null action throws when
		/// GetInvocationList is called. The other arities below work the same way.
		/// </summary>
		public static bool IsRegistered<T1>(this Action<T1> action, Delegate delegateMethod)
		{
			foreach(var d in action.GetInvocationList())
			{
				if(d == delegateMethod)
				{
					return true;
				}
			}
			return false;
		}
		
		public static bool IsRegistered<T1,T2>(this Action<T1,T2> action, Delegate delegateMethod)
		{
			foreach(var d in action.GetInvocationList())
			{
				if(d == delegateMethod)
				{
					return true;
				}
			}
			return false;
		}
		
		public static bool IsRegistered<T1, T2, T3>(this Action<T1, T2, T3> action,
		                                            Delegate delegateMethod)
		{
			foreach(var d in action.GetInvocationList())
			{
				if(d == delegateMethod)
				{
					return true;
				}
			}
			return false;
		}
		
		public static bool IsRegistered<T1,T2,T3,T4>(this Action<T1,T2,T3,T4> action,
		                                             Delegate delegateMethod)
		{
			foreach(var d in action.GetInvocationList())
			{
				if(d == delegateMethod)
				{
					return true;
				}
			}
			return false;
		}
		#endregion
		
		#region Animation extension methods
		
		public static bool HasAnimation(this GameObject gameObject)
		{
			// Checks for the legacy Animation component only.
			return gameObject.animation != null;
		}
		
		public static void SetSpeed(this Animation anim, float newSpeed)
		{
			// Changes only the state of the default clip; an Animation with no default clip
			// throws.
			anim[anim.clip.name].speed = newSpeed;
		}
		
		/// <summary>
		/// Gets the clips.
		/// </summary>
		/// <returns>The clips.</returns>
		/// <param name="anim">Animation.</param>
		public static List<AnimationClip> GetClips(this Animation anim)
		{
			List<AnimationClip> clips = new List<AnimationClip>();
			
			if(anim != null){
				// Enumerating an Animation yields one AnimationState per added clip; a null
				// Animation gives an empty list.
				foreach(AnimationState state in anim){
					clips.Add(state.clip);
				}
			}
			
			return clips;
		}
		
		#endregion
		
		#region Generic extension methods
		
		/// <summary>
		/// Returns value constrained between min and max boundaries including the boundaries
		/// </summary>
		public static T Clamp<T>(this T val, T min, T max) where T : IComparable<T> {
			// min is tested before max, so with min above max the result is min for values below
			// min and max for the rest. For example, 5.Clamp(0,3) gives 3.
			if (val.CompareTo(min) < 0) return min;
			else if (val.CompareTo(max) > 0) return max;
			else return val;
		}
		
		/// <summary>
		/// Returns list of values constrained between min and max boundaries including the boundaries
		/// </summary>
		public static T[] Clamp<T>(this T[] val, T min, T max) where T : IComparable<T> {
			// Clamps in place and returns the same array.
			for(int i=0;i<val.Length;i++){
				val[i] = Clamp<T>(val[i], min, max);
			}
			return val;
		}
		
		#endregion
		
		#region Bounds extension methods
		
		/// <summary>
		/// Inclusive on every edge and ignores z, so a point at any depth within the box's x and y
		/// range counts.
		/// </summary>
		public static bool ContainsRaw2D(this Bounds bounds,float x,float y)
		{
			return (y >= bounds.min.y && y <= bounds.max.y &&
			        x >= bounds.min.x && x <= bounds.max.x);
		}
		
		public static bool Contains2D(this Bounds bounds, Vector2 point)
		{
			return bounds.ContainsRaw2D(point.x,point.y);
		}
		
		public static bool ContainsOther2D(this Bounds bounds, Bounds other)
		{
			// All four corners of other's x and y rectangle must lie inside, with edges inclusive
			// and z ignored.
			return (bounds.ContainsRaw2D(other.min.x,other.min.y) &&
			        bounds.ContainsRaw2D(other.max.x,other.max.y) &&
			        bounds.ContainsRaw2D(other.max.x,other.min.y) &&
			        bounds.ContainsRaw2D(other.min.x,other.max.y));
		}
		#endregion
		
		#region Transform extension methods
		
		public static void AttachTo(this GameObject gameObject, Transform parent)
		{
			gameObject.transform.AttachTo(parent);
		}
		
		public static void AttachTo(this GameObject gameObject, Transform parent,
		                            Vector3 localScale, Vector3 localPosition)
		{
			gameObject.transform.AttachTo(parent, localScale, localPosition);
		}

		public static void AttachTo(this Transform transform, Transform parent)
		{
			// Snaps the transform to the parent's origin at unit local scale.
			transform.AttachTo(parent, Vector3.one, Vector3.zero);
		}
		
		public static void AttachTo(this Transform transform, Transform parent,
		                     Vector3 localScale, Vector3 localPosition)
		{
			// Rotation is not set here, so the rotation the parent setter keeps in world terms
			// carries over.
			transform.parent = null;
			transform.parent = parent;
			transform.localScale = localScale;
			transform.localPosition = localPosition;
		}
		#endregion
		
		#region Vector3 extensions

		/// <summary>
		/// Linear map without clamping: 5 in [0,10] maps to 150 in [100,200], and 15 maps to 250.
		/// When from1 equals to1, the float division yields infinity or NaN.
		/// </summary>
		public static float Remap(this float value, float from1, float to1, float from2, float to2) {
		    return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
		}

		public static float AngleSigned(this Vector3 vect, Vector3 other)
		{
			// The unsigned angle (0 to 180) takes the sign of the cross product's z, so it is
			// meant for the XY plane, with counterclockwise positive: right to up gives +90.
			// Mathf.Sign(0) is 1, so parallel vectors give a positive result.
			return Vector3.Angle(vect,other) * Mathf.Sign(Vector3.Cross(vect,other).z);
		}

		#endregion

		#region Range types extensions
		
		public static bool InRange(this float value, float a, float b)
		{
			// Both ends are inclusive, and a must not exceed b or every value is out of range.
			return (value >= a && value <= b);
		}
		public static bool InRange(this int value, int a, int b)
		{
			return (value >= a && value <= b);
		}
		
		public static bool InRange(this long value, long a, long b)
		{
			return (value >= a && value <= b);
		}
		
		public static bool InRange<T>(this List<T> l, int index)
		{
			// A null or empty list gives false, since Count-1 is -1 for an empty list.
			return (l != null && index.InRange(0,l.Count-1));
		}
		
		public static bool InRange<T>(this T[] l, int index)
		{
			return (l != null && index.InRange(0,l.Length-1));
		}
		#endregion
		
		#region Check unreal values
		
		public static bool IsNan(this Vector3 v)
		{
			return (float.IsNaN(v.x) || 
			        float.IsNaN(v.y) ||
			        float.IsNaN(v.z));
		}
		
		public static bool IsInfinity(this Vector3 v)
		{
			return (float.IsInfinity(v.x) || 
			        float.IsInfinity(v.y) ||
			        float.IsInfinity(v.z));
		}
		
		public static bool IsNan(this Quaternion q)
		{
			// Tests the derived Euler angles rather than the raw quaternion components.
			return (float.IsNaN(q.eulerAngles.x) || 
			        float.IsNaN(q.eulerAngles.y) ||
			        float.IsNaN(q.eulerAngles.z));
		}
		
		public static bool IsInfinity(this Quaternion q)
		{
			return (float.IsInfinity(q.eulerAngles.x) || 
			        float.IsInfinity(q.eulerAngles.y) ||
			        float.IsInfinity(q.eulerAngles.z));
		}
		#endregion
		
		#region Transform extension method
		
		public static void LookAt2D(this Transform transform, Vector3 target)
		{
			// Points the object's negative x axis at the target: a target straight above gives
			// atan2 90°, so z is 270 and local +x faces down. The offset is taken from
			// localPosition while the result is set as world rotation.
			Vector3 res = target - transform.localPosition;
			float angle = Mathf.Atan2 (res.y, res.x) * Mathf.Rad2Deg;
			transform.rotation = Quaternion.Euler (0, 0, (angle + 180));
		}
		#endregion

		#region Data conversion extensions

		public static string BytesAsReadableString(this long bytes, bool si = false, int decimals = 2) {
		
		// Below one unit it prints plain bytes, which includes any negative count. The exponent
		// comes from the log ratio: 1536 with base 1024 gives exp 1, prefix 'K' and "1.50 KB".
		// Negative decimals are treated as 0, and the number uses the current culture's decimal
		// separator.
		int unit = si ? 1000 : 1024;
		if (bytes < unit){
			return bytes + " B";
		}
		
		int exp = (int) (Math.Log(bytes) / Math.Log(unit));
		char pre = (si ? "kMGTPE" : "KMGTPE")[exp-1];
		return  string.Format("{0} {1}{2}B",(bytes / Math.Pow(unit, exp)).ToString("f"+Math.Max(decimals, 0)),pre,si ? "i" : string.Empty);
		}

		public static string ToStringLocale(this int number)
		{
			// Uses the CultureInfo from Locales.Instance.CI for group separators, with no
			// decimals. The fractional overloads below take the absolute value of decimals, so -2
			// behaves like 2.
			return number.ToString("N0",Locales.Instance.CI);
		}

		public static string ToStringLocale(this long number)
		{
			return number.ToString("N0",Locales.Instance.CI);
		}

		public static string ToStringLocale(this short number)
		{
			return number.ToString("N0",Locales.Instance.CI);
		}

		public static string ToStringLocale(this float number, int decimals = 0)
		{
			return number.ToString("N"+Mathf.Abs(decimals),Locales.Instance.CI);
		}

		public static string ToStringLocale(this double dNumber, int decimals = 0)
		{
			return dNumber.ToString("N"+Mathf.Abs(decimals),Locales.Instance.CI);
		}
		
		public static string ToStringLocale(this decimal number, int decimals = 0)
		{
			return number.ToString("N"+Mathf.Abs(decimals),Locales.Instance.CI);
		}

		public static string Currency(this int amount)
		{
			// Integer overloads always show two currency decimals, while the float and decimal
			// overloads default to none.
			return amount.ToString("C2",Locales.Instance.CI);
		}
		
		public static string Currency(this long amount)
		{
			return amount.ToString("C2",Locales.Instance.CI);
		}
		
		public static string Currency(this short amount)
		{
			return amount.ToString("C2",Locales.Instance.CI);
		}
		
		public static string Currency(this float amount, int decimals = 0)
		{
			return amount.ToString("C"+Mathf.Abs(decimals),Locales.Instance.CI);
		}
		
		public static string Currency(this decimal amount, int decimals = 0)
		{
			return amount.ToString("C"+Mathf.Abs(decimals),Locales.Instance.CI);
		}

		public static string Percentage(this int percentage)
		{
			// The "P" format multiplies by 100, so an integer 1 prints as 100 percent; the
			// fractional overloads expect 0.25 for 25 percent.
			return percentage.ToString("P0",Locales.Instance.CI);
		}
		
		public static string Percentage(this long percentage)
		{
			return percentage.ToString("P0",Locales.Instance.CI);
		}
		
		public static string Percentage(this short percentage)
		{
			return percentage.ToString("P0",Locales.Instance.CI);
		}
		
		public static string Percentage(this float percentage, int decimals = 0)
		{
			return percentage.ToString("P"+Mathf.Abs(decimals),Locales.Instance.CI);
		}
		
		public static string Percentage(this decimal percentage, int decimals = 0)
		{
			return percentage.ToString("P"+Mathf.Abs(decimals),Locales.Instance.CI);
		}
		
		public static string ToStringLocale(this CurrencyType currency, bool singular)
		{
			// For a value named V, singular looks up "Generic.Currency.Singular.V", and plural
			// looks up "Generic.Currency.V".
			return Locales.Instance.Get(string.Format("Generic.Currency{0}.{1}",
			                                          singular?".Singular":string.Empty,currency.ToString()));
		}
		#endregion
	}
}
