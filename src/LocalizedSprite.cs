/*
 * Switches a tk2dSprite on the same GameObject to the version of its current sprite that matches
 * the active locale, falling back to the English version. A sprite name counts as localized when
 * the text after its last underscore is a known locale code. SetSprite then searches the sprite
 * collection for a definition with the same prefix that ends in the target code. The switch runs
 * in Awake when OnAwake is set, on OnLocalesUpdated while enabled, and in Update whenever the
 * shown sprite differs from the name this component last set.
 */
using System.Linq;
using TaldaRio;
using UnityEngine;

public class LocalizedSprite : MonoBehaviour
{
    public bool OnAwake = true;

    private tk2dSprite sprite;
    /// <summary>
    /// Definition name last applied by SetSprite. Update compares against it to catch sprite
    /// changes made elsewhere.
    /// </summary>
    private string cachedSpriteName;
    /// <summary>
    /// Locale actually applied, which is "en" after a fallback. OnLocalesUpdated does nothing when
    /// the new code equals it.
    /// </summary>
    private string localeCode;

    void Awake()
    {
        sprite = gameObject.GetComponent<tk2dSprite>();
        if (OnAwake)
        {
            if (sprite != null)
            {
                UpdateSpriteLocale(sprite);
            }
        }
    }

    void OnEnable()
    {
        Locales locales = Locales.GetInstance();
        if (locales != null)
        {
            // Subscribed only while enabled, and removed first so the handler is never added
            // twice.
            locales.OnLocalesUpdated -= OnLocalesUpdated;
            locales.OnLocalesUpdated += OnLocalesUpdated;
        }
    }

    void OnDisable()
    {
        Locales locales = Locales.GetInstance();
        if (locales != null)
        {
            locales.OnLocalesUpdated -= OnLocalesUpdated;
        }
    }

    void OnLocalesUpdated(string newLocaleCode)
    {
        if (this.sprite != null && this.localeCode != newLocaleCode)
        {
            UpdateSpriteLocale(this.sprite);
        }
    }

    void UpdateSpriteLocale(tk2dSprite sprite)
    {
        SetSprite(sprite.CurrentSprite.name);
    }

    protected void Update()
    {
        if (sprite != null)
        {
            if (!sprite.CurrentSprite.name.Equals(cachedSpriteName))
            {
                UpdateSpriteLocale(sprite);
            }
        }
    }
    
    public void SetSprite(string spriteName)
    {
        if (sprite == null)
            return;
        
        string locale = Locales.Instance.LocaleCode;

        // Second is true only when a matching definition was found. A name that is not localized
        // also returns false, so the "en" retry runs and returns the same name.
        Pair<string, bool> localizedSprite = PollLocalizedSpriteName(spriteName, locale);
        if (!localizedSprite.Second)
        {
            locale = "en";
            localizedSprite = PollLocalizedSpriteName(spriteName, locale);
        }

        this.localeCode = locale;
        this.sprite.SetSprite(localizedSprite.First);
        this.cachedSpriteName = localizedSprite.First;
    }

    Pair<string, bool> PollLocalizedSpriteName(string spriteName, string locale)
    {
        if (!IsLocalizedSprite(spriteName))
        {
            return new Pair<string, bool>(spriteName, false);
        }

        foreach (tk2dSpriteDefinition spriteDefinition in sprite.Collection.inst.spriteDefinitions)
        {
            if (IsDesiredDefinition(spriteDefinition.name, spriteName, locale))
            {
                return new Pair<string, bool>(spriteDefinition.name, true);
            }
        }
        return new Pair<string, bool>(spriteName, false);
    }

    public bool IsLocalizedSprite(string spriteName)
    {
        // "button_es" counts as localized if "es" is in LocaleCodes.Locales; "button" has no
        // underscore and does not count.
        return spriteName.Contains('_') && TaldaRio.LocaleCodes.Locales.Contains(spriteName.Substring(spriteName.LastIndexOf('_') + 1));
    }

    public bool IsDesiredDefinition(string defName, string spriteName, string localeCode)
    {
        // With spriteName "button_es", defName "button_fr" and locale "fr": "button" is contained
        // in defName, and the tail from its last underscore, "_fr", contains "_fr", so it matches.
        // Both checks are containment tests, so a defName such as "bigbutton_fr" also matches.
        return defName.Contains(spriteName.Substring(0, spriteName.LastIndexOf('_'))) && defName.Substring(defName.LastIndexOf('_')).Contains("_" + localeCode);
    }

    bool SpriteNameDoesNotExist(tk2dSprite spr, string spriteName)
    {
        return spr.Collection.GetSpriteIdByName(spriteName) == -1;
    }

}
