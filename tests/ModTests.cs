using System;
using System.Linq;
using Contracts;
using UnityEngine;
using Xunit;

// The company registry, the game's events and the player loop are static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KillerKontracts.Tests
{
    /// <summary>
    /// Each test starts the mod as the game does, drives it through the stand-ins as the example
    /// does, and destroys it afterwards. Each test names its own companies.
    /// </summary>
    public class ModTests : IDisposable
    {
        /// <summary>
        /// Every ink segment the pad draws is recorded with this suffix. The number before it is
        /// the width of the drawn texture in pixels.
        /// </summary>
        const string Ink = " wide RGBA(0.55, 0.80, 1.00, 1.00)";
        readonly RivalryScenario scenario;
        readonly SigningWindow window;

        public ModTests()
        {
            ContractSystem.Instance = new ContractSystem();
            scenario = new GameObject().AddComponent<RivalryScenario>();
            window = new GameObject().AddComponent<SigningWindow>();
            PlayerLoop.RunFrame();
        }

        public void Dispose()
        {
            UnityEngine.Object.Destroy(window);
            UnityEngine.Object.Destroy(scenario);
            // Clearing the instance keeps one test's contracts from reaching the next test.
            ContractSystem.Instance = null;
        }

        /// <summary>
        /// PlayerLoop.Drawn holds only the lines of the most recent Repaint, so this string is one
        /// frame's drawing.
        /// </summary>
        static string Drawn { get { return string.Join("\n", PlayerLoop.Drawn); } }

        /// <summary>
        /// A deadline of 0 means none, so the window draws no Deadline line for it.
        /// </summary>
        static Contract Offer(string agent, string title = "A contract", double deadline = 0)
        {
            var c = new Contract
            {
                Agent = new Agent { Name = agent },
                Title = title,
                Synopsys = "Fly it.",
                FundsAdvance = 1000,
                FundsCompletion = 2000,
                ScienceCompletion = 3,
                ReputationCompletion = 4,
                DateDeadline = deadline
            };
            ContractSystem.Instance.Contracts.Add(c);
            return c;
        }

        static Contract Accept(Contract c)
        {
            c.ContractState = Contract.State.Active;
            GameEvents.Contract.onAccepted.Fire(c);
            PlayerLoop.RunFrame();
            return c;
        }

        // One stroke along y through the xs, in the next frame.
        static void Stroke(float y, params float[] xs)
        {
            PlayerLoop.QueueMouse(EventType.MouseDown, xs[0], y);
            foreach (var x in xs.Skip(1)) PlayerLoop.QueueMouse(EventType.MouseDrag, x, y);
            // The release repeats the last x, and it adds no point to the encoded stroke.
            PlayerLoop.QueueMouse(EventType.MouseUp, xs.Last(), y);
            PlayerLoop.RunFrame();
        }

        static void Click(string button)
        {
            GUILayout.Press(button);
            PlayerLoop.RunFrame();
            PlayerLoop.RunFrame();
        }

        static void Sign()
        {
            // This is 150 px across mid-height (65 of 130), above the 120 px signing needs. It is
            // encoded as 0.040,0.500;0.340,0.500.
            Stroke(65f, 20f, 170f);
            Click("Sign & Accept");
        }

        static void AltR()
        {
            Input.Hold(KeyCode.LeftAlt);
            Input.Press(KeyCode.R);
            PlayerLoop.RunFrame();
            // Alt is released only after the frame that reads R, because a press of R alone opens
            // nothing.
            Input.Release(KeyCode.LeftAlt);
        }

        [Fact]
        public void SigningWindowShowsTheFirstAcceptedContract()
        {
            // This company is registered only so the signing text has a rival to name.
            Companies.FromAgentName("Kerbodyne Window");
            // Both accepts fire before any frame, so the second contract waits behind the first.
            // The deadline is 433 six-hour days: floor(433 / 426) + 1 gives Y2, and 433 mod 426 +
            // 1 gives D8.
            GameEvents.Contract.onAccepted.Fire(Offer("Rockomax Window", "First contract", 433 * 6 * 3600.0));
            GameEvents.Contract.onAccepted.Fire(Offer("Rockomax Window", "Second contract"));
            PlayerLoop.RunFrame();
            Assert.StartsWith("== Contract Agreement ==\nRockomax Window\nFirst contract\nFly it.\nAdvance: 1,000 funds\n" +
                "Reward: 2,000 funds, 3 science, 4 reputation\nDeadline: Y2, D8\nSigning: +10 standing with Rockomax Window. " +
                "Rivals lose 5: ", Drawn);
            Assert.Contains("Kerbodyne Window", Drawn);
            Assert.DoesNotContain("Second contract", Drawn);
        }

        [Fact]
        public void PadInksFromInsideOnlyAndSignWaitsFor120Pixels()
        {
            Accept(Offer("Pad Inc"));
            // This stroke begins at x 600, outside the pad, so it leaves no ink at all.
            Stroke(50f, 600f, 400f);
            // Steps of 1, 1 and 100 px are recorded as textures 2 and 100 wide, 102 px in all.
            // That is short of 120, so the click below does nothing.
            Stroke(50f, 10f, 11f, 12f, 112f);
            Click("Sign & Accept");
            Assert.Empty(scenario.Signed);
            Assert.Contains("texture 2" + Ink + "\ntexture 100" + Ink + "\n[Clear]\n[Tear Up]\n[Sign & Accept] (disabled)", Drawn);
            // This stroke starts inside at 480 and drags to 700, but the ink stops at the 500 px
            // edge, 20 px wide. That brings the total to 122 px and enables signing.
            Stroke(80f, 480f, 700f);
            Assert.Contains("texture 20" + Ink, Drawn);
            Assert.EndsWith("[Sign & Accept]", Drawn);
            // Clear removes all the ink, which disables signing again.
            Click("Clear");
            Assert.DoesNotContain(Ink, Drawn);
            Assert.EndsWith("(disabled)", Drawn);
        }

        [Fact]
        public void SignAndAcceptRecordsTheContractAndMovesStandingOnce()
        {
            var rival = Companies.FromAgentName("Kerbodyne Signing");
            var bystander = Companies.FromAgentName("Bystander Signing");
            // The record takes the clock at the moment of signing, hence 777.
            Planetarium.UT = 777;
            var c = Accept(Offer("Rockomax Signing", "Signed contract"));
            Sign();
            var r = scenario.Signed.Single();
            Assert.Equal(new[] { c.ContractGuid.ToString(), "Signed contract", "rockomaxsigning", "0.040,0.500;0.340,0.500" },
                new[] { r.Guid, r.Title, r.CompanyId, r.Strokes });
            Assert.Equal(777, r.UT);
            // Recording the same contract a second time adds no record and moves no standing.
            scenario.RecordSignature(c, Companies.Find("rockomaxsigning"), "");
            Assert.Single(scenario.Signed);
            // The signer gains 10, its rival Kerbodyne loses 5, and a company that is neither
            // loses 2.
            Assert.Equal(new[] { 10f, -5f, -2f },
                new[] { scenario.GetStanding("rockomaxsigning"), scenario.GetStanding(rival.Id), scenario.GetStanding(bystander.Id) });
        }

        [Fact]
        public void TearUpCancelsWithoutStandingAndShowsTheNextBlank()
        {
            var first = Offer("Torn Up Inc", "First contract");
            var next = Offer("Torn Up Inc", "Next contract");
            Accept(first);
            Accept(next);
            Stroke(65f, 20f, 170f);
            // Tear Up acts on the first accepted contract even though ink was drawn on its pad.
            Click("Tear Up");
            Assert.Equal(Contract.State.Cancelled, first.ContractState);
            Assert.Equal(0f, scenario.GetStanding("tornupinc"));
            Assert.Empty(scenario.Signed);
            // The next contract comes up with a blank pad. Its zero deadline draws no Deadline
            // line, and its company's signing text names no rivals.
            Assert.Contains("Next contract", Drawn);
            Assert.DoesNotContain("Deadline", Drawn);
            Assert.DoesNotContain("Rivals", Drawn);
            Assert.DoesNotContain(Ink, Drawn);
        }

        [Fact]
        public void AltRTogglesTheStandingsWindow()
        {
            // Standings are set directly here, with no signing involved.
            scenario.AddStanding(Companies.FromAgentName("Up Standings").Id, 9.6f);
            scenario.AddStanding(Companies.FromAgentName("Down Standings").Id, -60f);
            Companies.FromAgentName("Zero Standings");
            // R without Alt draws nothing.
            Input.Press(KeyCode.R);
            PlayerLoop.RunFrame();
            Assert.Empty(PlayerLoop.Drawn);
            AltR();
            Assert.StartsWith("== Company Standings (Alt+R) ==", Drawn);
            // Each row draws a 280 px background, then a bar 280 × (standing + 100) / 200 px wide:
            // 9.6 gives 153, −60 gives 56 and 0 gives 140. The label rounds 9.6 to +10.
            const string Back = "\ntexture 280 wide RGBA(1.00, 1.00, 1.00, 0.15)\ntexture ";
            Assert.Contains("Up Standings\n+10  Neutral" + Back + "153 wide RGBA(0.30, 0.80, 0.40, 1.00)", Drawn);
            Assert.Contains("Down Standings\n-60  Hostile" + Back + "56 wide RGBA(0.90, 0.30, 0.30, 1.00)", Drawn);
            Assert.Contains("Zero Standings\n0  Neutral" + Back + "140 wide", Drawn);
            AltR();
            Assert.Empty(PlayerLoop.Drawn);
            // With the scenario gone, the window still toggles but only reports that no save is
            // loaded.
            UnityEngine.Object.Destroy(scenario);
            AltR();
            Assert.Equal("== Company Standings (Alt+R) ==\nNo save loaded.", Drawn);
        }

        [Fact]
        public void HostileOffersAreWithdrawnAfter2sThenEvery3s()
        {
            // −50 is already Hostile, as the tier test below shows.
            scenario.AddStanding(Companies.FromAgentName("Hostile Board").Id, -50f);
            var offer = Offer("Hostile Board");
            var active = Offer("Hostile Board");
            active.ContractState = Contract.State.Active;
            var other = Offer("Other Board");
            // The first check comes at 2 s: after 1.9 s the offer remains, and after 2.1 s it is
            // withdrawn.
            PlayerLoop.RunFrame(1.9f);
            Assert.Equal(Contract.State.Offered, offer.ContractState);
            PlayerLoop.RunFrame(0.2f);
            // Only offered contracts of the hostile company go. The active contract and the other
            // company's offer stay.
            Assert.Equal(new[] { Contract.State.Withdrawn, Contract.State.Active, Contract.State.Offered },
                new[] { offer.ContractState, active.ContractState, other.ContractState });
            // Later checks come every 3 s, so the next is at 5 s: at 4.9 s the new offer stays,
            // and at 5.1 s it is withdrawn.
            var late = Offer("Hostile Board");
            PlayerLoop.RunFrame(2.8f);
            Assert.Equal(Contract.State.Offered, late.ContractState);
            PlayerLoop.RunFrame(0.2f);
            Assert.Equal(Contract.State.Withdrawn, late.ContractState);
        }

        [Fact]
        public void SignedContractsMoveStandingWhenCompletedOrFailed()
        {
            var done = Accept(Offer("Done Outcome"));
            Sign();
            var failed = Accept(Offer("Failed Outcome"));
            Sign();
            GameEvents.Contract.onCompleted.Fire(done);
            GameEvents.Contract.onFailed.Fire(failed);
            // Outcome events for contracts that were never signed move no standing.
            GameEvents.Contract.onCompleted.Fire(Offer("Failed Outcome"));
            GameEvents.Contract.onFailed.Fire(Offer("Done Outcome"));
            // Done Outcome gets +10 for signing, −2 when Failed Outcome signs, and +15 on
            // completion. Failed Outcome did not exist when Done Outcome signed, so it has only
            // +10 and −20 on failure.
            Assert.Equal(10f - 2f + 15f, scenario.GetStanding("doneoutcome"));
            Assert.Equal(10f - 20f, scenario.GetStanding("failedoutcome"));
        }

        [Fact]
        public void SaveWritesEachStandingAndRecordAndLoadReplacesThem()
        {
            Accept(Offer("Saved Inc", "Saved contract"));
            Sign();
            var node = new ConfigNode("SCENARIO");
            scenario.OnSave(node);
            var standing = node.GetNodes("STANDING").Single(n => n.GetValue("id") == "savedinc");
            // Standing values are written with two decimals.
            Assert.Equal(new[] { "Saved Inc", "10.00" }, new[] { standing.GetValue("title"), standing.GetValue("value") });
            var signed = node.GetNodes("SIGNED").Single();
            Assert.Equal(new[] { "Saved contract", "savedinc", "0.040,0.500;0.340,0.500" },
                new[] { signed.GetValue("title"), signed.GetValue("company"), signed.GetValue("strokes") });

            // This standing is added after saving, so the load below must put it back to 0.
            scenario.AddStanding("unsavedinc", 5f);
            var loaded = node.AddNode("STANDING");
            loaded.AddValue("id", "loadedinc");
            loaded.AddValue("title", "Loaded Inc");
            loaded.AddValue("value", "-42.5");
            // A STANDING node with no title and a value that is not a number registers no company.
            var broken = node.AddNode("STANDING");
            broken.AddValue("id", "brokeninc");
            broken.AddValue("value", "lots");
            // A SIGNED node holding only an unreadable ut is still kept as a record, with a null
            // guid and UT 0.
            node.AddNode("SIGNED").AddValue("ut", "never");
            // Loading replaces the scenario's standings and records with the node's.
            scenario.OnLoad(node);
            Assert.Equal(new[] { 10f, -42.5f, 0f },
                new[] { scenario.GetStanding("savedinc"), scenario.GetStanding("loadedinc"), scenario.GetStanding("unsavedinc") });
            Assert.Equal("Loaded Inc", Companies.Find("loadedinc").Title);
            Assert.Null(Companies.Find("brokeninc"));
            Assert.Equal(new[] { signed.GetValue("guid"), null }, scenario.Signed.Select(r => r.Guid));
            Assert.Equal(0, scenario.Signed[1].UT);
        }

        [Fact]
        public void SavedStrokesDecodeToThePadsShapeSkippingMalformedPoints()
        {
            Accept(Offer("Strokes Inc"));
            // On the 500 × 130 pad, x values 50, 250 and 450 become 0.1, 0.5 and 0.9, and y values
            // 26 and 104 become 0.2 and 0.8. The second stroke is a press with no drag, a single
            // point.
            Stroke(26f, 50f, 250f);
            Stroke(104f, 450f);
            Click("Sign & Accept");
            var strokes = SignaturePad.Decode(scenario.Signed.Single().Strokes);
            Assert.Equal(new[] { 0.1f, 0.2f, 0.5f, 0.2f, 0.9f, 0.8f },
                strokes.SelectMany(s => s).SelectMany(p => new[] { p.x, p.y }).ToArray());
            Assert.Equal(new[] { 2, 1 }, strokes.Select(s => s.Count));
            // Strokes split at |, points at ; and coordinates at commas. junk, 1,x and the
            // three-number point are dropped, as is the stroke left empty, leaving one stroke of
            // two points.
            var decoded = SignaturePad.Decode("0.1,0.2;junk;0.3,0.4|;1,x|0.5,0.5,0.5");
            Assert.Equal(new[] { 0.1f, 0.2f, 0.3f, 0.4f }, decoded.Single().SelectMany(p => new[] { p.x, p.y }));
        }

        [Fact]
        public void AcceptQueuesOnlyNamedUnsignedContractsOnce()
        {
            // An agent name with no letters makes no company, so nothing is queued or drawn.
            Accept(Offer("-- ! --"));
            Assert.Empty(PlayerLoop.Drawn);
            var signed = Accept(Offer("Guard Queue", "Signed contract"));
            Sign();
            // Accepting an already signed contract again shows nothing.
            Accept(signed);
            Assert.Empty(PlayerLoop.Drawn);
            var shown = Accept(Offer("Guard Queue", "Shown contract"));
            var queued = Accept(Offer("Guard Queue", "Queued contract"));
            // Repeated accepts of contracts already shown or queued do not add them twice, so two
            // tear-ups empty the window.
            Accept(queued);
            Accept(shown);
            Click("Tear Up");
            Assert.Contains("Queued contract", Drawn);
            Click("Tear Up");
            Assert.Empty(PlayerLoop.Drawn);
        }

        [Fact]
        public void AgentNamesBecomeCompaniesWithRivals()
        {
            var co = Companies.FromAgentName("Rockomax Names Conglomerate!");
            // The id is the name's letters in lower case, with the spaces and the exclamation mark
            // dropped.
            Assert.Equal("rockomaxnamesconglomerate", co.Id);
            Assert.Null(Companies.FromAgentName("-- ! --"));
            // After an empty title is registered, the next agent name with this id becomes the
            // title. A null title changes nothing.
            Companies.Register(co.Id, "");
            Companies.FromAgentName("rockomax names conglomerate");
            Assert.Equal("rockomax names conglomerate", co.Title);
            Companies.Register(co.Id, null);
            Assert.Equal("rockomax names conglomerate", co.Title);
            var rival = Companies.FromAgentName("Kerbodyne Names");
            var both = Companies.FromAgentName("Rockomax Kerbodyne Names");
            // Rivalry holds in both orders, and a company whose name has both rival names is not
            // its own rival.
            Assert.True(Companies.AreRivals(co, rival));
            Assert.True(Companies.AreRivals(rival, co));
            Assert.False(Companies.AreRivals(both, both));
            Assert.False(Companies.AreRivals(co, Companies.FromAgentName("Other Names")));
        }

        [Fact]
        public void StandingIsClampedAndTieredAtItsBoundaries()
        {
            scenario.AddStanding("clamped", -98f);
            scenario.AddStanding("clamped", -5f);
            // −98 − 5 clamps to −100, and adding 250 from there clamps to 100.
            Assert.Equal(-100f, scenario.GetStanding("clamped"));
            scenario.AddStanding("clamped", 250f);
            Assert.Equal(100f, scenario.GetStanding("clamped"));
            // Hostile is at or below −50, Cold is between −50 and −15, Neutral runs from −15
            // through 25, Friendly is above 25 through 60, and Preferred is above 60.
            Assert.Equal(new[] { "Hostile", "Cold", "Cold", "Neutral", "Neutral", "Friendly", "Friendly", "Preferred" },
                new[] { -50f, -49.9f, -15.1f, -15f, 25f, 25.1f, 60f, 60.1f }.Select(RivalryScenario.TierName));
        }
    }
}
