/*
 * Fills a tk2dTextMesh on the same GameObject with a string from the Locales singleton, and
 * refreshes it whenever Locales raises OnLocalesUpdated. Start reads the current locale code,
 * renders LocaleKey at once if OnAwake is set, then subscribes; OnDestroy unsubscribes.
 * SetLabelText builds the lookup key, by default prefixed with the name of the outermost ancestor
 * that has a Node component. It also stores the last key and its format arguments, so a locale
 * change redraws the same text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

public class LocalizedLabel : MonoBehaviour
{
    public bool OnAwake = true;
    public bool IsKeyAbsolute = false;

    private string localeCode = string.Empty;

    public string LocaleKey;
    /// <summary>
    /// Last base key passed to SetLabelText. On a locale change it is used instead of LocaleKey, so
    /// text set from code is kept.
    /// </summary>
    private string subKey;

    /// <summary>
    /// Format arguments from the last SetLabelText call; UpdateLocale passes them again.
    /// </summary>
    private List<object> args = new List<object>();

    void Start()
    {
        localeCode = Locales.Instance.LocaleCode;
        if (OnAwake)
        {
            this.UpdateLocale(this.LocaleKey);
        }
        RegisterCallbacks();
    }

    void OnDestroy()
    {
        UnregisterCallbacks();
    }

    void UpdateLocale(string localeKey)
    {
        if (string.IsNullOrEmpty(localeKey))
        {
            // With no key, the object's own name is the key. With relative keys, a label named
            // Title under a Node root named Menu looks up menu.title, because Locales lowercases
            // keys.
            localeKey = gameObject.name;
        }
        SetLabelText(localeKey, args.ToArray());
    }

    void RegisterCallbacks()
    {
        Locales locales = Locales.Instance;
        if (locales != null)
        {
            // Removing the handler before adding it means it is never attached twice.
            locales.OnLocalesUpdated -= OnLocalesUpdated;
            locales.OnLocalesUpdated += OnLocalesUpdated;
        }
    }

    void UnregisterCallbacks()
    {
        Locales locales = Locales.Instance;
        if (locales != null)
        {
            locales.OnLocalesUpdated -= OnLocalesUpdated;
        }
    }

    void OnLocalesUpdated(string localeCode)
    {
        this.localeCode = localeCode;
        UpdateLocale(string.IsNullOrEmpty(subKey) ? LocaleKey : subKey);
    }

    string GetRootName()
    {
        // Starts from this object's name. Each ancestor with a Node overwrites it, so the topmost
        // one wins; with none, the label's own name is used.
        var name = base.name;
        var parentTransform = transform.parent;

        while (parentTransform != null)
        {
            if (parentTransform.GetComponent<Node>() != null)
            {
                name = parentTransform.name;
            }
            parentTransform = parentTransform.parent;
        }

        return name;
    }

    public void SetLabelText(string baseKey, params object[] args )
    {
        var root = CleanRoot(GetRootName());
        var locKey = IsKeyAbsolute ? baseKey : string.Format("{0}.{1}", root, baseKey);
        tk2dTextMesh textMesh = GetComponent<tk2dTextMesh>();
        if (textMesh != null)
        {
            var localized = string.Empty;
            try
            {
                localized = Locales.Instance.Get(locKey, args);
            }
            catch (Exception ex)
            {
                Debug.LogWarning(string.Format("Failed to get localization with key '{0}' for label {1}. Error: {2}", baseKey, this.GetGameObjectPath(), ex));
            }
            textMesh.text = localized;
            // maxChars is set to the new text's length. If the lookup threw, the text is empty and
            // maxChars becomes 0.
            textMesh.maxChars = textMesh.text.Length;
            // The key and arguments are saved only when a text mesh exists, so a failed call
            // leaves the old ones for the next refresh.
            subKey = baseKey;
            this.args.Clear();
            if (args != null)
            {
                this.args.AddRange(args);
            }
        }
        else
        {
            Debug.LogError(string.Format("LocalizedLabel attached to GameObject without a tk2dTextMesh: {0}", this.GetGameObjectPath()));
        }
    }

    string CleanRoot(string root)
    {
        // Removes the instance suffix by cutting at the first '(', so "Dialog(Clone)" becomes
        // "Dialog".
        return root.Contains("(Clone)") ? root.Substring(0, root.IndexOf('(')) : root;
    }
}
