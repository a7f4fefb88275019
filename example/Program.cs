using RoR2;
using SniperRevived;
using SniperRevived.Content;
using StandIn;
using UnityEngine;

// The host's part at launch: the loader creates the plug-in, the game loads its content and catalogs, and a run
// starts for the local user with the Sniper; a couple of seconds of steps run. What is printed is the plug-in's log.
Host.LoadPlugin(typeof(SniperRevivedPlugin));
Host.LoadGame();
Host.StartRun(SniperSurvivor.survivorDef, Vector3.zero);
Host.Step(2f);
Host.Clear();
