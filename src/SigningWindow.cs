/*
 * Runs in the Space Center scene. It queues each accepted contract that has an agent and shows
 * them one at a time in a signing window with a signature pad. The buttons in OnGUI only set
 * action, and Update carries it out on its next run: it records the signature with RivalryScenario
 * or cancels the contract, then takes the next contract from the queue. A repeating timer
 * withdraws offers from hostile companies, and Alt+R toggles a window listing every known
 * company's standing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace KillerKontracts
{
    /// <summary>
    /// Interrupts each accepted contract and makes the player sign it or tear it up.
    /// Offers from hostile companies are withdrawn from the contract board.
    /// </summary>
    [KSPAddon(KSPAddon.Startup.SpaceCentre, false)]
    public class SigningWindow : MonoBehaviour
    {
        /// <summary>
        /// Fixed, distinct ids for the two GUILayout windows.
        /// </summary>
        const int SigningWindowId = 20903;
        const int StandingsWindowId = 20904;

        readonly List<Contracts.Contract> queue = new List<Contracts.Contract>();
        readonly SignaturePad pad = new SignaturePad();

        Contracts.Contract pending;
        Company pendingCompany;
        Rect signingRect;

        bool showStandings;
        Rect standingsRect = new Rect(20f, 80f, 320f, 10f);

        PendingAction action = PendingAction.None;
        enum PendingAction { None, Sign, TearUp }

        GUIStyle titleStyle, wrapStyle;

        void Start()
        {
            // Centred for the 540-pixel-wide window. The 10-pixel height lets GUILayout grow the
            // window to fit its content.
            signingRect = new Rect(Screen.width * 0.5f - 270f, Screen.height * 0.5f - 280f, 540f, 10f);
            GameEvents.Contract.onAccepted.Add(OnAccepted);
            // The first check runs after 2 seconds, then every 3 seconds.
            InvokeRepeating("FilterOffers", 2f, 3f);
        }

        void OnDestroy()
        {
            GameEvents.Contract.onAccepted.Remove(OnAccepted);
            CancelInvoke("FilterOffers");
        }

        void OnAccepted(Contracts.Contract c)
        {
            // Contracts with no usable agent name are not queued. Neither are contracts already
            // signed, already queued or already on screen.
            if (Companies.FromContract(c) == null) return;
            if (RivalryScenario.Instance != null && RivalryScenario.Instance.FindSigned(c) != null) return;
            if (!queue.Contains(c) && c != pending) queue.Add(c);
        }

        void Update()
        {
            // The action is applied here rather than inside OnGUI, and it is cleared every frame
            // even when no contract was pending.
            if (action != PendingAction.None && pending != null)
            {
                // If no RivalryScenario is loaded, Sign closes the window without recording
                // anything.
                if (action == PendingAction.Sign && RivalryScenario.Instance != null)
                    RivalryScenario.Instance.RecordSignature(pending, pendingCompany, pad.EncodeNormalized());
                else if (action == PendingAction.TearUp)
                    pending.Cancel();
                pending = null;
                pendingCompany = null;
            }
            action = PendingAction.None;

            // The queue is first in, first out. The pad is wiped and the window height reset, so
            // the window shrinks to the new contract's content.
            if (pending == null && queue.Count > 0)
            {
                pending = queue[0];
                queue.RemoveAt(0);
                pendingCompany = Companies.FromContract(pending);
                pad.Clear();
                signingRect.height = 10f;
            }

            // Alt+R toggles the standings window.
            bool alt = Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
            if (alt && Input.GetKeyDown(KeyCode.R)) showStandings = !showStandings;
        }

        /// <summary>Withdraws hostile companies' offers on sight.</summary>
        void FilterOffers()
        {
            // Calling FromContract here also registers each offering agent. That is how companies
            // enter Companies.All and so receive penalties from later signatures.
            if (Contracts.ContractSystem.Instance == null || RivalryScenario.Instance == null) return;
            var hostile = new List<Contracts.Contract>();
            foreach (var c in Contracts.ContractSystem.Instance.Contracts)
            {
                if (c.ContractState != Contracts.Contract.State.Offered) continue;
                var co = Companies.FromContract(c);
                if (co != null && RivalryScenario.Instance.IsHostile(co.Id)) hostile.Add(c);
            }
            // Withdrawals happen in a second pass, after the contract list has been enumerated.
            foreach (var c in hostile) c.Withdraw();
        }

        void OnGUI()
        {
            GUI.skin = HighLogic.Skin;
            EnsureStyles();
            if (pending != null)
                signingRect = GUILayout.Window(SigningWindowId, signingRect, DrawSigning, "Contract Agreement", GUILayout.Width(540f));
            if (showStandings)
                standingsRect = GUILayout.Window(StandingsWindowId, standingsRect, DrawStandings, "Company Standings (Alt+R)", GUILayout.Width(320f));
        }

        void EnsureStyles()
        {
            if (titleStyle != null) return;
            titleStyle = new GUIStyle(HighLogic.Skin.label) { fontSize = 16, fontStyle = FontStyle.Bold, wordWrap = true };
            wrapStyle = new GUIStyle(HighLogic.Skin.label) { wordWrap = true };
        }

        void DrawSigning(int id)
        {
            if (pending == null || pendingCompany == null) return;
            GUILayout.Label(pendingCompany.Title, titleStyle);
            GUILayout.Label(pending.Title, titleStyle);
            GUILayout.Space(4f);
            if (!string.IsNullOrEmpty(pending.Synopsys)) GUILayout.Label(pending.Synopsys, wrapStyle);
            GUILayout.Space(6f);
            GUILayout.Label("Advance: " + pending.FundsAdvance.ToString("N0") + " funds", wrapStyle);
            GUILayout.Label("Reward: " + pending.FundsCompletion.ToString("N0") + " funds, " +
                            pending.ScienceCompletion.ToString("N0") + " science, " +
                            pending.ReputationCompletion.ToString("N0") + " reputation", wrapStyle);
            if (pending.DateDeadline > 0) GUILayout.Label("Deadline: " + KSPUtil.PrintDateCompact(pending.DateDeadline, false, false), wrapStyle);
            GUILayout.Space(6f);
            GUILayout.Label(RivalryPreview(), wrapStyle);
            GUILayout.Space(8f);

            Rect padRect = GUILayoutUtility.GetRect(500f, 130f);
            pad.Draw(padRect);
            GUILayout.Space(6f);

            GUILayout.BeginHorizontal();
            if (GUILayout.Button("Clear")) pad.Clear();
            GUILayout.FlexibleSpace();
            if (GUILayout.Button("Tear Up")) action = PendingAction.TearUp;
            // Sign & Accept stays disabled until the pad has enough ink. GUI.enabled is restored
            // afterwards so later controls aren't greyed out.
            GUI.enabled = pad.IsValid;
            if (GUILayout.Button("Sign & Accept")) action = PendingAction.Sign;
            GUI.enabled = true;
            GUILayout.EndHorizontal();

            // Only the top 24-pixel strip drags the window, so pen strokes on the pad don't move
            // it.
            GUI.DragWindow(new Rect(0, 0, 10000, 24));
        }

        string RivalryPreview()
        {
            var sb = new StringBuilder();
            sb.Append("Signing: +").Append(RivalryScenario.SignBonus.ToString("0")).Append(" standing with ")
              .Append(pendingCompany.Title).Append(". ");
            var rivals = new List<string>();
            // Rivals are taken only from companies already registered, and AreRivals excludes the
            // company itself.
            foreach (var co in Companies.All)
                if (Companies.AreRivals(pendingCompany, co)) rivals.Add(co.Title);
            if (rivals.Count > 0)
                sb.Append("Rivals lose ").Append(RivalryScenario.RivalPenalty.ToString("0"))
                  .Append(": ").Append(string.Join(", ", rivals.ToArray())).Append(". ");
            sb.Append("Every other company loses ").Append(RivalryScenario.BystanderPenalty.ToString("0")).Append('.');
            return sb.ToString();
        }

        void DrawStandings(int id)
        {
            var rv = RivalryScenario.Instance;
            if (rv == null) { GUILayout.Label("No save loaded."); return; }
            if (Companies.All.Count == 0) GUILayout.Label("No companies seen yet. Visit Mission Control.");
            foreach (var co in Companies.All)
            {
                float v = rv.GetStanding(co.Id);
                GUILayout.BeginHorizontal();
                GUILayout.Label(co.Title, GUILayout.Width(130f));
                GUILayout.FlexibleSpace();
                // Shows the value rounded and signed: 12.4 shows "+12", -3 shows "-3" and 0 shows
                // "0".
                GUILayout.Label(v.ToString("+0;-0;0") + "  " + RivalryScenario.TierName(v));
                GUILayout.EndHorizontal();
                DrawBar(v);
                GUILayout.Space(4f);
            }
            GUI.DragWindow(new Rect(0, 0, 10000, 24));
        }

        static void DrawBar(float v)
        {
            Rect r = GUILayoutUtility.GetRect(280f, 8f);
            Color prev = GUI.color;
            GUI.color = new Color(1f, 1f, 1f, 0.15f);
            GUI.DrawTexture(r, Texture2D.whiteTexture);
            // Maps -100..100 onto 0..1, so at -50 the bar fills a quarter of the track. Negative
            // values are drawn red, and zero and above green.
            float t = Mathf.InverseLerp(RivalryScenario.MinStanding, RivalryScenario.MaxStanding, v);
            GUI.color = v < 0f ? new Color(0.9f, 0.3f, 0.3f) : new Color(0.3f, 0.8f, 0.4f);
            GUI.DrawTexture(new Rect(r.x, r.y, r.width * t, r.height), Texture2D.whiteTexture);
            GUI.color = prev;
        }
    }
}
