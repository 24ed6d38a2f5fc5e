/*
 * Serialized group of countries with a priority that Localize uses to order databases, highest
 * first. Get finds a country by code without regard to case, building a dictionary keyed by
 * lowercase code on first use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Seltevel
{
    [Serializable]
    public class LocalizeDatabase
    {
        private const string TAG = "LocalizeDatabase";

        [SerializeField]
        private LocalizeCountry[] countries;

        [SerializeField]
        private int priority;

        public bool Initialized { get; private set; }

        public int Priority { get => priority; set => priority = value; }
        public LocalizeCountry[] Countries { get => countries; set => countries = value; }

        Dictionary<string, LocalizeCountry> countriesDict;

        public void Init()
        {
            if (Initialized)
                return;
            // Set before building, so the body runs at most once per instance.
            Initialized = true;

            countriesDict = new Dictionary<string, LocalizeCountry>();
            // Each country's Init also runs here, building its key dictionary.
            for (int i = 0; i < this.countries.Length; i++)
            {
                countries[i].Init();
                // Codes that differ only in case collide here and make Add throw
                // ArgumentException.
                countriesDict.Add( countries[i].Code.ToLower(), countries[i] );
            }
        }

        public LocalizeCountry Get(string code)
        {
            Init();

            // A null code throws NullReferenceException from ToLower.
            code = code.ToLower();
            if (this.countriesDict != null)
            {
                this.countriesDict.TryGetValue( code, out var country );
                return country;
            }
            else
            {
                for (int i = 0; i < this.countries.Length; i++)
                {
                    if (code == this.countries[i].Code.ToLower())
                    {
                        return this.countries[i];
                    }
                }

                return null;
            }
        }
    }
}
