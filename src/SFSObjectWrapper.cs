/*
 * Wraps a SmartFox ISFSObject for typed subclasses and keeps two copies of its data: the raw
 * object and a Hashtable parsed from its JSON. The constructor turns an ISFSObject, Hashtable or
 * JSON string into an ISFSObject with InitObject, and UpdateObject then fills both fields.
 * Subclasses override UpdateObject to build nested wrappers after calling base. The static helpers
 * build T through reflection, so T needs a public constructor that accepts the argument passed.
 */
using TaldaRio.Extensions;
using Sfs2X.Entities.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using XUPorterJSON;

public abstract class SFSObjectWrapper<T> where T : class
{
    protected ISFSObject rawObj;
    protected Hashtable rawHash;

    public SFSObjectWrapper(object obj)
    {
        // UpdateObject is virtual, so a subclass override runs here, before the subclass
        // constructor body.
        UpdateObject(InitObject(obj));
    }

    protected virtual ISFSObject InitObject(object obj)
    {
        if(obj is ISFSObject) return (ISFSObject)obj;
        if(obj is Hashtable) return SerializeFromHash((Hashtable)obj);
        if(obj is string) return SerializeFromJson((string)obj);
        // Any other type, and null, gives null, which UpdateObject replaces with an empty object.
        return null;
    }

    public virtual void UpdateObject(ISFSObject obj)
    {
        if(obj == null)
        {
            Debug.LogWarning(string.Format("SFSObjectWrapper<{0}> can not be loaded from invalid data. Using empty SFSObject.",typeof(T)));
            rawObj = new SFSObject();
            rawHash = new Hashtable();
        }
        else
        {
            // Raw
            rawObj = obj;

            // Using Hash to avoid JSON parse issue
            try
            {
                // The hash is rebuilt from rawObj's own JSON, so both views hold the same data. If
                // parsing fails, rawObj keeps its data but rawHash is empty, and getters that read
                // the hash return their defaults.
                rawHash = ToJson().FromJSONString();
            }
            catch (Exception)
            {
                Debug.LogWarning("If you read this, you've to fix it. God bless you.");
                rawHash = new Hashtable();
            }
        }
    }


    public virtual ISFSObject SerializeFromHash(Hashtable hash)
    {
        return SFSObject.NewFromJsonData(hash.toJson());
    }

    public virtual ISFSObject SerializeFromJson(string json)
    {
        return SFSObject.NewFromJsonData(json);
    }

    public virtual ISFSObject GetRawObject()
    {
        return rawObj;
    }

    public string ToJson()
    {
        return rawObj.ToJson();
    }

    public Hashtable ToHash()
    {
        return rawHash;
    }

    public string GetDump()
    {
        return rawObj == null ? "Raw Object is null" : rawObj.GetDump();
    }

    public override string ToString()
    {
        return string.Format("{0}: {1}",typeof(T).ToString(),GetDump());
    }

    public TEnum ParseTypeString<TEnum>(string prefix, string typeStr)
    {
        int i = typeStr.IndexOf(prefix);

        // With prefix "type." and typeStr "game.type.casual.mode", i is 5 and the substring is
        // "casual.mode", which becomes "casualmode". Without the prefix, the whole string is used.
        string enumType = typeStr.Substring((i == -1) ? 0 : (i + prefix.Length)).Replace(".", string.Empty);

        TEnum result;

        try
        {
            result = (TEnum)Enum.Parse(typeof(TEnum), enumType, true);
        }
        catch (ArgumentException)
        {
            // This fallback throws as well if TEnum has no member spelled "unkown".
            result = (TEnum)Enum.Parse(typeof(TEnum), "unkown", true);
        }

        return result;
    }

    public static IEnumerable<T> EnumerateFromArray(ISFSArray array)
    {
        for (int i = 0; i < array.Size(); i++)
        {
            // A missing or non-object entry yields null, so results line up with the array
            // indices.
            var sfsObj = array.GetObject(i, (ISFSObject) null);

            if (sfsObj != null)
                yield return (T) Activator.CreateInstance(typeof (T), sfsObj);
            else
                yield return null;
        }
    }

    public static List<T> CreateFromArray(ISFSArray array)
    {
        var list = new List<T>(array.Count);
        // The null entries from EnumerateFromArray are kept in the list.
        list.AddRange(EnumerateFromArray(array));
        return list;
    }

    public static List<T> CreateFromArray(ArrayList array)
    {
        var list = new List<T>(array.Count);

        // Unlike the ISFSArray overload, entries that are not a Hashtable are skipped, so the list
        // can be shorter than the input.
        for (int i = 0; i < array.Count; i++)
        {
            var hash = array[i] as Hashtable;
            if (hash != null)
            {
                var t=CreateOrNull(hash);
                if (t != null)
                    list.Add(t);
            }
        }

        return list;
    }

    public static T CreateOrNull(object obj)
    {
        if (obj != null)
            return (T) Activator.CreateInstance(typeof (T), obj);
        else
            return null;
    }
}
