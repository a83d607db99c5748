// Does the game's part and no more: offers contracts, loads a save, starts the mod's two classes
// and drives them frame by frame, printing what the mod drew and computed.
using System;
using Contracts;
using KillerKontracts;
using UnityEngine;

// A day is six hours, the length KSPUtil divides by. The clock starts at 21,600,000 s, and the
// orbit deadline falls on day 1030, which that formula prints as Y3, D179.
const double Day = 6 * 3600;
Planetarium.UT = 1000 * Day;
ContractSystem.Instance = new ContractSystem();
var orbit = Offer("Rockomax Conglomerate", "Orbit Kerbin", 30 * Day);
// A deadline of 0 leaves DateDeadline at 0 rather than adding the clock.
var landing = Offer("Probodobodyne Inc", "Land on the Mun", 0);
var rescue = Offer("Kerbodyne", "Rescue Bill from orbit", 0);
Offer("Rockomax Conglomerate", "Test the Mainsail", 0);
Offer(null, "Haul ore for nobody", 0);
Offer("Jebediah Junkyard", "Salvage a booster", 0);

// The save already holds a company that dislikes the player.
var save = new ConfigNode("SCENARIO");
var saved = save.AddNode("STANDING");
// The id is the title's letters in lower case, the form Companies.FromAgentName gives in the
// tests, so this entry matches the junkyard's offer.
saved.AddValue("id", "jebediahjunkyard");
saved.AddValue("title", "Jebediah Junkyard");
// −60 is in the Hostile tier, which has its offers withdrawn once the scenario has run 2 s.
saved.AddValue("value", "-60");

var scenario = new GameObject().AddComponent<RivalryScenario>();
// Loading replaces whatever standings the new scenario started with.
scenario.OnLoad(save);
new GameObject().AddComponent<SigningWindow>();
PlayerLoop.RunFrame();

Accept(orbit);
Show("Accepted " + orbit.Title);
// This stroke runs from x 20 to 110, which is 90 px, below the 120 px signing waits for. The
// second stroke brings the total to 180 px.
Draw(60f, 3);
Show("Drew 90 px of ink");
Draw(90f, 3);
Show("Drew 90 px more");
Click("Sign & Accept");
Console.WriteLine("Signed " + orbit.Title + "; " + Standings());

Accept(landing);
Accept(rescue);
Show("Accepted " + landing.Title + " and " + rescue.Title);
// Tear Up acts on the contract shown, the landing, and cancels it without moving standing. The
// rescue then comes up on a blank pad.
Click("Tear Up");
Show("Tore up " + landing.Title + ": " + landing.ContractState + "; " + Standings());
Draw(60f, 5);
Show("Drew 150 px of ink");
// Clear wipes the 150 px already drawn, so only the stroke drawn next is signed.
Click("Clear");
Show("Pressed Clear");
Draw(60f, 5);
Click("Sign & Accept");
Console.WriteLine("Signed " + rescue.Title + "; " + Standings());

// The two seconds reach the first check for hostile offers, which withdraws the junkyard's salvage
// contract.
PlayerLoop.RunFrame(2f);
Console.WriteLine("-- 2 s later, the offers:");
foreach (var c in ContractSystem.Instance.Contracts)
    Console.WriteLine("   " + c.Title + ": " + c.ContractState);

// The state is set before each event fires. A signed contract that completes adds 15 to its
// company, and one that fails takes 20.
orbit.ContractState = Contract.State.Completed;
GameEvents.Contract.onCompleted.Fire(orbit);
rescue.ContractState = Contract.State.Failed;
GameEvents.Contract.onFailed.Fire(rescue);
Input.Hold(KeyCode.LeftAlt);
Input.Press(KeyCode.R);
PlayerLoop.RunFrame();
Input.Release(KeyCode.LeftAlt);
Show("Completed " + orbit.Title + ", failed " + rescue.Title + ", pressed Alt+R");

var node = new ConfigNode("SCENARIO");
scenario.OnSave(node);
Console.WriteLine("-- Saved:\n" + node);
foreach (var signed in node.GetNodes("SIGNED"))
{
    // Strokes come back as pad fractions. The orbit's two strokes of one press and three drags
    // give 8 points, and the rescue's single stroke gives 6.
    var strokes = SignaturePad.Decode(signed.GetValue("strokes"));
    var points = 0;
    foreach (var stroke in strokes) points += stroke.Count;
    Console.WriteLine("Signature on " + signed.GetValue("title") + ": " + strokes.Count + " strokes, " + points + " points");
}
UnityEngine.Object.Destroy(scenario);
// A fresh scenario loading only the saved node shows the save holds everything the mod needs.
new GameObject().AddComponent<RivalryScenario>().OnLoad(node);
PlayerLoop.RunFrame();
Show("Loaded the save into a new scenario");

Contract Offer(string agent, string title, double deadline)
{
    var c = new Contract
    {
        Agent = agent == null ? null : new Agent { Name = agent },
        Title = title,
        Synopsys = "The client wants this done before its rivals do.",
        FundsAdvance = 12000,
        FundsCompletion = 48000,
        ScienceCompletion = 5,
        ReputationCompletion = 8,
        DateDeadline = deadline == 0 ? 0 : Planetarium.UT + deadline
    };
    ContractSystem.Instance.Contracts.Add(c);
    return c;
}

void Accept(Contract c)
{
    c.ContractState = Contract.State.Active;
    GameEvents.Contract.onAccepted.Fire(c);
    PlayerLoop.RunFrame();
}

// A stroke across the pad in 30 px steps, drawn in the next frame.
void Draw(float y, int steps)
{
    PlayerLoop.QueueMouse(EventType.MouseDown, 20f, y);
    for (var i = 1; i <= steps; i++) PlayerLoop.QueueMouse(EventType.MouseDrag, 20f + 30f * i, y);
    PlayerLoop.QueueMouse(EventType.MouseUp, 20f + 30f * steps, y);
    PlayerLoop.RunFrame();
}

// The button returns true in the next frame, and the mod acts on it in the frame after.
void Click(string button)
{
    GUILayout.Press(button);
    PlayerLoop.RunFrame();
    PlayerLoop.RunFrame();
}

string Standings()
{
    var text = "standings:";
    foreach (var co in Companies.All) text += " " + co.Title + " " + RivalryScenario.Instance.GetStanding(co.Id);
    return text;
}

void Show(string step)
{
    Console.WriteLine("-- " + step);
    foreach (var line in PlayerLoop.Drawn) Console.WriteLine("   " + line);
}
