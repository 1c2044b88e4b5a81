/*
 * Abstract base for sound banks that map shout names to sounds. Each public lookup lower-cases the
 * name and passes it to the matching abstract Bank method, so subclasses only ever see lower-case
 * keys. GetKeys caches the subclass's key list, and Init and Cleanup bracket the bank's life with
 * an owning IShouter.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using TaldaRio.Extensions;

namespace TaldaRio
{
    public abstract class ShouterBank
    {
        public int LastIndex { get; private set; }
        public IShouter Owner { get; private set; }


        //----------------------------------------------------------
        public void Init(IShouter owner)
        {
            this.Owner = owner;
            this.InitBank();

            // Cleared after InitBank because InitBank can fill the cache while the bank is still
            // loading; the next GetKeys call rebuilds it.
            this.CleanKeyCache();
        }

        public void Cleanup()
        {
            this.CleanupBank();
            this.CleanKeyCache();
            this.Owner = null;
        }

 
        //----------------------------------------------------------
        private string[] keyCache = new string[0];

        public string[] GetKeys()
        {
            // Rebuilt only when empty, so keys added after the first call stay hidden until
            // CleanKeyCache or Init runs.
            if (keyCache == null || keyCache.Length == 0)
                keyCache = GetBankKeys().ToLower();

            return keyCache;
        }

        public void CleanKeyCache()
        {
            // Resizing to length 0 marks the cache empty, so GetKeys rebuilds it.
            Array.Resize(ref keyCache, 0);
        }


        // abstract
        //-----------------------------------------------------------
        protected abstract void InitBank();

        protected abstract void CleanupBank();

        protected abstract void CleanupShout(string shout);

        protected abstract string[] GetBankKeys();

        //------------------------------------------------------------------
        public List<string> Ls(params string[] elements)
        {
            List<string> list = new List<string>();
            list.AddRange(elements);

            return list;
        }

        protected abstract bool HasBankShout(string shout);

        public bool HasShout(string shout)
        {
            return HasBankShout(shout.ToLowerInvariant());
        }

        protected abstract AudioSource BankLoadShout(string shout, bool loop);

        /// <summary>
        /// Like the other lookups the name is lower-cased here, so callers may pass it in
        /// any case.
        /// </summary>
        public AudioSource LoadShout(string shout, bool loop)
        {
            return BankLoadShout(shout.ToLowerInvariant(), loop);
        }

        protected abstract AudioSource BankShout(string shout);

        public AudioSource Shout(string shout)
        {
            return BankShout(shout.ToLowerInvariant());
        }

        protected abstract AudioSource BankShout(string shout, int index);

        public AudioSource Shout(string shout, int index)
        {
            return BankShout(shout.ToLowerInvariant(), index);
        }

        protected abstract AudioSource BankShoutLoop(string shout);

        public AudioSource ShoutLoop(string shout)
        {
            return BankShoutLoop(shout.ToLowerInvariant());
        }

        //---------------------------------------------------------
        protected void CleanupShout(Enum shout)
        {
            this.CleanupShout(shout.Name(true));
        }
    }
}
