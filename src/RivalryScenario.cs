/*
 * Stores each company's standing, from -100 to 100, and the list of contracts the player signed,
 * and writes both into the game save. Standing changes only through AddStanding, which clamps it.
 * RecordSignature gives the bonus and applies the penalties to every known company, and the
 * contract completed and failed events change standing only for contracts already recorded as
 * signed. The static Instance points at the live module so the signing window can reach it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace KillerKontracts
{
    /// <summary>A contract the player has signed for.</summary>
    public class SignedRecord
    {
        public string Guid;
        public string Title;
        public string CompanyId;
        public string Strokes;   // normalized ink, encoded
        public double UT;
    }

    /// <summary>
    /// Faction standing and the signing record. Persists inside the game save,
    /// so companies remember the player across sessions.
    /// </summary>
    [KSPScenario(ScenarioCreationOptions.AddToAllGames,
        GameScenes.SPACECENTER, GameScenes.FLIGHT, GameScenes.TRACKSTATION, GameScenes.EDITOR)]
    public class RivalryScenario : ScenarioModule
    {
        public const float MinStanding = -100f;
        public const float MaxStanding = 100f;
        public const float HostileThreshold = -50f;
        public const float SignBonus = 10f;
        public const float RivalPenalty = 5f;
        public const float BystanderPenalty = 2f;
        public const float CompleteBonus = 15f;
        public const float FailPenalty = 20f;

        /// <summary>
        /// A company with no entry reads as 0, the neutral start.
        /// </summary>
        private readonly Dictionary<string, float> standing = new Dictionary<string, float>();
        private readonly List<SignedRecord> signed = new List<SignedRecord>();

        public static RivalryScenario Instance { get; private set; }

        public List<SignedRecord> Signed { get { return signed; } }

        public override void OnAwake()
        {
            base.OnAwake();
            // The handlers added here are removed in OnDestroy, and Instance is cleared there only
            // if no newer module has already replaced it.
            Instance = this;
            GameEvents.Contract.onCompleted.Add(OnCompleted);
            GameEvents.Contract.onFailed.Add(OnFailed);
        }

        void OnDestroy()
        {
            GameEvents.Contract.onCompleted.Remove(OnCompleted);
            GameEvents.Contract.onFailed.Remove(OnFailed);
            if (Instance == this) Instance = null;
        }

        public float GetStanding(string companyId)
        {
            float v;
            return standing.TryGetValue(companyId, out v) ? v : 0f;
        }

        public void AddStanding(string companyId, float delta)
        {
            // The result is clamped to MinStanding..MaxStanding: at 95, a +10 bonus stores 100,
            // not 105.
            float v = GetStanding(companyId) + delta;
            if (v < MinStanding) v = MinStanding;
            if (v > MaxStanding) v = MaxStanding;
            standing[companyId] = v;
        }

        public bool IsHostile(string companyId) { return GetStanding(companyId) <= HostileThreshold; }

        /// <summary>
        /// Bands are: -50 and below Hostile, above -50 to below -15 Cold, -15 to 25 Neutral, above
        /// 25 up to 60 Friendly, and above 60 Preferred.
        /// </summary>
        public static string TierName(float v)
        {
            if (v <= HostileThreshold) return "Hostile";
            if (v < -15f) return "Cold";
            if (v <= 25f) return "Neutral";
            if (v <= 60f) return "Friendly";
            return "Preferred";
        }

        public SignedRecord FindSigned(Contracts.Contract c)
        {
            string guid = c.ContractGuid.ToString();
            return signed.Find(r => r.Guid == guid);
        }

        /// <summary>The one place standing moves on a signature.</summary>
        public void RecordSignature(Contracts.Contract c, Company company, string encodedStrokes)
        {
            // A contract already signed is ignored, so one signature cannot move standing twice.
            if (FindSigned(c) != null) return;
            signed.Add(new SignedRecord
            {
                Guid = c.ContractGuid.ToString(),
                Title = c.Title,
                CompanyId = company.Id,
                Strokes = encodedStrokes,
                UT = Planetarium.GetUniversalTime()
            });
            AddStanding(company.Id, SignBonus);
            // Every other registered company loses standing. With A a rival of B and C unrelated,
            // signing for A gives A +10, B -5 and C -2. Only companies registered so far are in
            // Companies.All.
            foreach (var other in Companies.All)
            {
                if (other.Id == company.Id) continue;
                AddStanding(other.Id, Companies.AreRivals(company, other) ? -RivalPenalty : -BystanderPenalty);
            }
        }

        void OnCompleted(Contracts.Contract c)
        {
            var co = Companies.FromContract(c);
            // A contract finished without a recorded signature leaves standing untouched.
            if (co != null && FindSigned(c) != null) AddStanding(co.Id, CompleteBonus);
        }

        void OnFailed(Contracts.Contract c)
        {
            var co = Companies.FromContract(c);
            if (co != null && FindSigned(c) != null) AddStanding(co.Id, -FailPenalty);
        }

        public override void OnSave(ConfigNode node)
        {
            foreach (var kv in standing)
            {
                var n = node.AddNode("STANDING");
                n.AddValue("id", kv.Key);
                var co = Companies.Find(kv.Key);
                // The title is saved so OnLoad can register the company under its display name
                // before any contract names it.
                if (co != null) n.AddValue("title", co.Title);
                n.AddValue("value", kv.Value.ToString("F2", CultureInfo.InvariantCulture));
            }
            foreach (var r in signed)
            {
                var n = node.AddNode("SIGNED");
                n.AddValue("guid", r.Guid);
                n.AddValue("title", r.Title);
                n.AddValue("company", r.CompanyId);
                // "R" keeps the full double, while standing is saved with two decimals.
                n.AddValue("ut", r.UT.ToString("R", CultureInfo.InvariantCulture));
                n.AddValue("strokes", r.Strokes);
            }
        }

        public override void OnLoad(ConfigNode node)
        {
            // Clearing first keeps a loaded save from merging with the one before it.
            standing.Clear();
            signed.Clear();
            foreach (ConfigNode n in node.GetNodes("STANDING"))
            {
                float v;
                // A standing entry whose value won't parse is skipped entirely.
                if (!float.TryParse(n.GetValue("value"), NumberStyles.Float, CultureInfo.InvariantCulture, out v)) continue;
                string id = n.GetValue("id");
                standing[id] = v;
                Companies.Register(id, n.GetValue("title"));
            }
            foreach (ConfigNode n in node.GetNodes("SIGNED"))
            {
                double ut;
                // A missing or bad ut leaves 0, the value TryParse gives its out parameter on
                // failure.
                double.TryParse(n.GetValue("ut"), NumberStyles.Float, CultureInfo.InvariantCulture, out ut);
                signed.Add(new SignedRecord
                {
                    Guid = n.GetValue("guid"),
                    Title = n.GetValue("title"),
                    CompanyId = n.GetValue("company"),
                    Strokes = n.GetValue("strokes"),
                    UT = ut
                });
            }
        }
    }
}
