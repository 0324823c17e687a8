using System.Collections.Generic;
using System.Linq;
using Il2CppSLZ.Marrow;
using Il2CppSLZ.Marrow.AI;
using UnityEngine;

namespace CoilHead;

// Finds the living NPCs that see the local body's head.
internal sealed class NpcWatcherScanner : ThrottledScanner<AIBrain>
{
	protected override IEnumerable<AIBrain> Find(RigManager rig, Vector3 head) => Object.FindObjectsOfType<AIBrain>().Where(brain => !brain.isDead && SightQuery.Sees(brain.transform.position, brain.transform.forward, head));
}
