/*
 * Keeps a static registry of companies, keyed by a normalized id built from contract agent names,
 * and decides whether two companies are rivals. FromContract and FromAgentName normalize the name
 * and go through Register, which creates an entry on first sight and after that only refreshes its
 * title. Find looks a company up without creating one.
 */
using System;
using System.Collections.Generic;
using Contracts;
using UnityEngine;

namespace KillerKontracts
{
    public class Company
    {
        public readonly string Id;
        public string Title;
        public Company(string id, string title)
        {
            Id = id;
            Title = title;
        }
    }

    public static class Companies
    {
        /// <summary>
        /// Keyed by the normalized id, with one Company per id.
        /// </summary>
        private static readonly Dictionary<string, Company> all = new Dictionary<string, Company>();

        // Crude rivalries: substring pairs matched against normalized agency ids.
        static readonly string[][] RivalPairs =
        {
            new[] { "rockomax", "kerbodyne" },
            new[] { "probodobodyne", "zaltonic" },
            new[] { "reactionsystems", "c7aerospace" },
            new[] { "kerlington", "integratedintegrals" },
            new[] { "winterowl", "periapsis" },
            new[] { "rokea", "vacco" }
        };

        /// <summary>
        /// Returns a fresh copy, so callers can register companies while they iterate the result.
        /// </summary>
        public static List<Company> All { get { return new List<Company>(all.Values); } }

        public static string Normalize(string s)
        {
            // Keeps only letters and digits, lower-cased invariantly: "Foo-Bar 9" becomes
            // "foobar9", and null or empty input gives "".
            if (string.IsNullOrEmpty(s)) return "";
            var chars = new List<char>();
            foreach (char c in s)
                if (char.IsLetterOrDigit(c)) chars.Add(char.ToLowerInvariant(c));
            return new string(chars.ToArray());
        }

        public static Company Register(string id, string title)
        {
            Company existing;
            if (all.TryGetValue(id, out existing))
            {
                // An empty title never overwrites a known one, so a saved entry with no title
                // keeps the name already learned.
                if (!string.IsNullOrEmpty(title)) existing.Title = title;
                return existing;
            }
            var co = new Company(id, !string.IsNullOrEmpty(title) ? title : id);
            all[id] = co;
            return co;
        }

        public static Company FromAgentName(string agentName)
        {
            string id = Normalize(agentName);
            // A name with no letters or digits yields no company.
            if (id.Length == 0) return null;
            return Register(id, agentName);
        }

        public static Company FromContract(Contract contract)
        {
            if (contract == null || contract.Agent == null) return null;
            return FromAgentName(contract.Agent.Name);
        }

        public static Company Find(string id)
        {
            Company co;
            return all.TryGetValue(id, out co) ? co : null;
        }

        public static bool AreRivals(Company a, Company b)
        {
            if (a == null || b == null || a.Id == b.Id) return false;
            foreach (var pair in RivalPairs)
            {
                // Matching is by substring and works in either order, so any id that contains one
                // side of a pair counts as a rival. A company is never its own rival.
                if ((a.Id.Contains(pair[0]) && b.Id.Contains(pair[1])) ||
                    (a.Id.Contains(pair[1]) && b.Id.Contains(pair[0]))) return true;
            }
            return false;
        }
    }
}
