/*
 * Builds small scenes in code and checks level components against worked positions: rails made of
 * two child RailPoints, the closest spawn point, multipliers and their order, on-screen messages
 * and their lifetimes, the editor tools that generate rail markers, domination triggers and spawn
 * points, and the recorder's playback. Make creates a GameObject, optionally parents it, places it
 * in world space and adds one component; Rail and MakeMessages build on it. Time passes only
 * through EngineLoop.Step, so every lifetime is counted in frames of 1/60 s. The last test instead
 * loads the registered Level_SkatePark scene and checks what its tool generated.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class LevelTests : EngineTest {
	/// <summary>
	/// position is set after parenting and is the world position, so the parent decides only the
	/// hierarchy, not where the object ends up.
	/// </summary>
	static T Make<T>(string name, Vector3 position, Transform parent = null) where T : Component {
		GameObject go = new GameObject(name);
		if (parent != null) go.transform.SetParent(parent);
		go.transform.position = position;
		return go.AddComponent<T>();
	}

	/// <summary>
	/// The rail object sits at the origin, so its point children's world positions are exactly
	/// start and end.
	/// </summary>
	static RailController Rail(Vector3 start, Vector3 end) {
		RailController rail = Make<RailController>("Rail", Vector3.zero);
		Make<RailPoint>("RailPoint (Start)", start, rail.transform);
		Make<RailPoint>("RailPoint (End)", end, rail.transform);
		return rail;
	}

	[Fact]
	public void RailAnswersNearOverAndHeightAlongItsLine() {
		// Along x, rising from 1 to 2.
		RailController rail = Rail(new Vector3(0, 1, 0), new Vector3(10, 2, 0));
		// At x=5 the rail is at height 1 + (2 - 1) * 5/10 = 1.5; a point 0.1 above and 0.1 to the
		// side counts as over it, while one 1 to the side (z=1) or past the end at x=11 does not.
		Assert.True(rail.isOverRail(new Vector3(5, 1.6f, 0.1f)));
		// The height comes from the point's place along the rail, not from its own y of 3.
		Assert.Equal(1.5f, rail.GetRailHeight(new Vector3(5, 3, 0)), 3);
		Assert.True(rail.horizontal);
		Assert.False(rail.isOverRail(new Vector3(5, 1.6f, 1f)));
		Assert.False(rail.isOverRail(new Vector3(11, 2.1f, 0f)));

		// Within reach and heading for it, or heading away, or out of reach.
		Assert.True(rail.isNearRail(new Vector3(5, 2, 1), new Vector3(3, 0, -1)));
		// Same place, but the velocity's z of +1 now points away from the rail at z=0.
		Assert.False(rail.isNearRail(new Vector3(5, 2, 1), new Vector3(3, 0, 1)));
		// At z=3 the point is out of reach even while heading in.
		Assert.False(rail.isNearRail(new Vector3(5, 2, 3), new Vector3(3, 0, -1)));
		// At y=4 the point is 2.5 above the rail's 1.5 at x=5, too high to count as near.
		Assert.False(rail.isNearRail(new Vector3(5, 4, 1), new Vector3(3, 0, -1)));

		// 1.6 and 1.4 lie either side of the rail's 1.5 at x=5; 1.7, 0.2 above, is within the
		// same-height band, while 2.5, a full 1 above, is not.
		Assert.True(rail.isHigherThanRail(new Vector3(5, 1.6f, 0)));
		Assert.False(rail.isHigherThanRail(new Vector3(5, 1.4f, 0)));
		Assert.True(rail.isSameHeightAsRail(new Vector3(5, 1.7f, 0)));
		Assert.False(rail.isSameHeightAsRail(new Vector3(5, 2.5f, 0)));
	}

	[Fact]
	public void NextPositionIsOnTheRailOneStepAheadTheWayTheBoardMoves() {
		// This rail runs along z from 10 down to 0, and horizontal is expected false for it,
		// unlike the x-aligned rail above.
		RailController rail = Rail(new Vector3(2, 1, 10), new Vector3(2, 1, 0));
		Assert.False(rail.horizontal);

		// The board at z=5 is put on the rail's line at x=2, y=1 and moved by speed 4 for one
		// fixed step along its -z velocity, giving z = 5 - 4 * fixedDeltaTime.
		Vector3 next = rail.NextPosition(new Vector3(2.2f, 1.3f, 5), new Vector3(0, 0, -4), 4f, true);
		Assert.Equal(new Vector3(2, 1, 5 - 4f * Time.fixedDeltaTime), next);

		// Approaching, the point stays between the ends.
		next = rail.NextPosition(new Vector3(3, 1.3f, -1), new Vector3(0, 0, -4), 4f, false);
		Assert.Equal(new Vector3(2, 1, 0), next);
	}

	[Fact]
	public void TheClosestSpawnPointIsChosenAndNeverTheOrigin() {
		SpawnPointController controller = Make<SpawnPointController>("SpawnPoints", Vector3.zero);
		// With no SpawnPoint children yet, the answer still must not be the origin.
		Assert.NotEqual(Vector3.zero, controller.GetClosestSpawnPoint(new Vector3(1, 0, 1)));

		Make<SpawnPoint>("A", new Vector3(10, 0, 0), controller.transform);
		Make<SpawnPoint>("B", new Vector3(-3, 0, 4), controller.transform);
		Make<SpawnPoint>("C", new Vector3(0, 0, -8), controller.transform);
		// From (-1,5,1) the squared distances are 38 for B, 147 for A and 107 for C, or 13, 122
		// and 82 without y, so B is nearest either way; from (7,0,-3), A at 18 beats C at 74 and B
		// at 149.
		Assert.Equal(new Vector3(-3, 0, 4), controller.GetClosestSpawnPoint(new Vector3(-1, 5, 1)));
		Assert.Equal(new Vector3(10, 0, 0), controller.GetClosestSpawnPoint(new Vector3(7, 0, -3)));
	}

	[Fact]
	public void ACollectedMultiplierGivesItsFactorAndIsGoneUntilItRespawns() {
		Multiplier multiplier = Make<Multiplier>("Multiplier", Vector3.zero);
		MeshRenderer renderer = multiplier.gameObject.AddComponent<MeshRenderer>();
		MeshCollider trigger = multiplier.gameObject.AddComponent<MeshCollider>();
		multiplier.respawnTime = 1f;

		// Collected(true) is expected to give factor 2 and switch off both the renderer and the
		// trigger collider.
		Assert.Equal(2, multiplier.Collected(true));
		Assert.False(renderer.enabled);
		Assert.False(trigger.enabled);

		// 70 frames at 1/60 s are about 1.17 s, just past the respawnTime of 1, after which both
		// are back on.
		for (int i = 0; i < 70; i++) EngineLoop.Step(1f / 60f);
		Assert.True(renderer.enabled);
		Assert.True(trigger.enabled);

		// Hidden in the opponent's turn.
		multiplier.showSelf = false;
		// Called directly, so the hidden state is checked without waiting for a frame.
		multiplier.UpdateState();
		Assert.False(renderer.enabled);
	}

	[Fact]
	public void MultipliersSortByPlaceWhateverTheSceneOrder() {
		Multiplier a = Make<Multiplier>("A", new Vector3(5, 0, 0));
		Multiplier b = Make<Multiplier>("B", new Vector3(-2, 0, 3));
		Multiplier c = Make<Multiplier>("C", new Vector3(-2, 0, -1));
		List<Multiplier> one = new List<Multiplier> { a, b, c };
		List<Multiplier> other = new List<Multiplier> { b, c, a };
		one.Sort(new MultiplierSorter());
		other.Sort(new MultiplierSorter());
		// The same order c, b, a must come from both starting lists, so the comparer decides by
		// the multipliers' places alone, not by their order in the list.
		Assert.Equal(new[] { c, b, a }, one);
		Assert.Equal(one, other);
	}

	/// <summary>
	/// The template gets a Text label and becomes prefabMessage; the messages created below are
	/// expected to come from it, and their text is read through label.
	/// </summary>
	static Messages MakeMessages() {
		Messages messages = Make<Messages>("Messages", Vector3.zero);
		Message template = Make<Message>("Template", Vector3.zero, messages.transform);
		template.label = template.gameObject.AddComponent<Text>();
		messages.prefabMessage = template;
		return messages;
	}

	[Fact]
	public void AMessageKeepsItsPointsAndLivesWhileItChanges() {
		Messages messages = MakeMessages();
		Message trick = messages.NewMessage(1, "KICKFLIP", 100);
		// 100 plus 50 gives 150, which the label shows after the title as "KICKFLIP 150".
		trick.AddPoints(50);
		Assert.Equal(150, trick.points);
		Assert.Equal("KICKFLIP 150", trick.label.text);
		Message sub = messages.NewSubMessage(trick, 1, "BONUS", 20);
		Message multiplier = messages.NewMultiplierMessage("NEXT TRICK   x2", -66666666);
		Assert.Equal("NEXT TRICK   x2", multiplier.label.text);

		// The points change at frames 0, 30 and 60, which is expected to keep the trick message
		// and its sub message alive through these 90 frames, 1.5 s.
		for (int i = 0; i < 90; i++) {
			if (i % 30 == 0) trick.SetPoints(trick.points + 10);
			EngineLoop.Step(1f / 60f);
		}
		// These checks use the engine's == against null, which is true once an object is
		// destroyed, so the held references can show whether a message is gone.
		Assert.True(trick != null && sub != null);

		// Unchanged, it goes after its time, its sub message with it; the multiplier stays until ended.
		for (int i = 0; i < 150; i++) EngineLoop.Step(1f / 60f);
		// After 150 unchanged frames, 2.5 s, both the trick message and its sub message must be
		// gone.
		Assert.True(trick == null && sub == null);
		Assert.True(multiplier != null);
		// Zeroing the time left ends the multiplier message; two frames are stepped before
		// checking that it is gone.
		multiplier.timeToLiveLeft = 0f;
		EngineLoop.Step(1f / 60f);
		EngineLoop.Step(1f / 60f);
		Assert.True(multiplier == null);
	}

	[Fact]
	public void ANewTrickMessageEndsTheOneBefore() {
		Messages messages = MakeMessages();
		Message first = messages.NewMessage(0, "OLLIE", 10);
		Message second = messages.NewMessage(0, "GRIND", 5);
		// Two frames after a second trick message with the same first argument 0, the first one
		// must be gone and the second still there.
		EngineLoop.Step(1f / 60f);
		EngineLoop.Step(1f / 60f);
		Assert.True(first == null);
		Assert.True(second != null);
	}

	/// <summary>
	/// A mesh with bounds only, centred on its object and of the given size, which is all the
	/// editor tools below read in these tests.
	/// </summary>
	static Mesh Box(Vector3 size) {
		Mesh mesh = new Mesh();
		mesh.bounds = new Bounds(Vector3.zero, size);
		return mesh;
	}

	[Fact]
	public void EditorMarkRailsPutsRailPointsOnThinBarriers() {
		// Rail1 is 10 long and 0.2 high and deep, a thin barrier at z=5; Barrier2 is 4 by 1 by 4
		// and must get no marker.
		MeshCollider rail = Make<MeshCollider>("Rail1", new Vector3(0, 0, 5));
		rail.sharedMesh = Box(new Vector3(10, 0.2f, 0.2f));
		MeshCollider wide = Make<MeshCollider>("Barrier2", new Vector3(20, 0, 0));
		wide.sharedMesh = Box(new Vector3(4, 1, 4));
		EditorMarkRails tool = Make<EditorMarkRails>("Tool", Vector3.zero);

		// Run twice, yet only one RailController may come out, parented to Rail1.
		tool.CreateMarkers();
		tool.CreateMarkers();
		EngineLoop.Step(1f / 60f);

		RailController[] controllers = Object.FindObjectsOfType<RailController>();
		Assert.Single(controllers);
		Assert.Same(rail.transform, controllers[0].transform.parent);
		// Rail1's top is at y 0.1, half its 0.2 height, so a point at z=5 is over it and one at
		// z=6 is not, and the rail height anywhere along it is 0.1.
		Assert.True(controllers[0].isOverRail(new Vector3(0, 0.2f, 5)));
		Assert.False(controllers[0].isOverRail(new Vector3(0, 0.2f, 6)));
		Assert.True(controllers[0].horizontal);
		Assert.Equal(0.1f, controllers[0].GetRailHeight(new Vector3(3, 1, 5)), 3);
	}

	[Fact]
	public void EditorDominationAddsOneTriggerToRampsAndRails() {
		PhysicMaterial material = new PhysicMaterial("DominationTrigger");
		// All four objects share the same 1 by 1 by 1 mesh, so which of them get triggers can only
		// follow from their names: RampA and Rail do, RampMiddle and Wall do not.
		foreach (string name in new[] { "RampA", "RampMiddle", "Rail", "Wall" }) {
			MeshRenderer renderer = Make<MeshRenderer>(name, Vector3.zero);
			renderer.gameObject.AddComponent<MeshFilter>().sharedMesh = Box(Vector3.one);
		}
		EditorDomination tool = Make<EditorDomination>("Tool", Vector3.zero);
		tool.material = material;

		// Run twice, yet each chosen object must end with a single trigger.
		tool.CreateDominationTriggers();
		tool.CreateDominationTriggers();
		EngineLoop.Step(1f / 60f);

		List<string> owners = new List<string>();
		foreach (DominationData data in Object.FindObjectsOfType<DominationData>()) owners.Add(data.name);
		owners.Sort();
		Assert.Equal(new[] { "Rail", "RampA" }, owners);
		foreach (string name in owners) {
			// GetComponentsInChildren also counts a collider on the object itself, so Single means
			// exactly one collider in the whole subtree, the generated trigger.
			MeshCollider[] triggers = GameObject.Find(name).GetComponentsInChildren<MeshCollider>();
			Assert.Single(triggers);
			Assert.True(triggers[0].isTrigger && triggers[0].convex);
			Assert.Equal("Domination (Generated)", triggers[0].name);
			Assert.Same(material, triggers[0].sharedMaterial);
		}
	}

	[Fact]
	public void TheRecorderPlaysBackWhatItRecordedAndRestoresWhatItSaved() {
		Recorder recorder = Make<Recorder>("Recorder", Vector3.zero);
		Transform board = new GameObject("Board").transform;
		Transform arrow = new GameObject("Arrow").transform;
		arrow.SetParent(board);
		// The board records its defaults; the arrow records its active state and its local
		// transform.
		recorder.AddObject(board, RecordObject.RecordFlags.RecordDefaults);
		recorder.AddObject(arrow, RecordObject.RecordFlags.ActiveState | RecordObject.RecordFlags.RecordTransform | RecordObject.RecordFlags.LocalTransform);
		// Frame i has the board at x=i, the arrow at local y 1 + i, and the arrow active only on
		// even frames.
		for (int i = 0; i < 10; i++) {
			board.position = new Vector3(i, 0, 0);
			arrow.localPosition = new Vector3(0, 1 + i, 0);
			arrow.gameObject.SetActive(i % 2 == 0);
			recorder.Record(i / 60f, 1f / 60f);
			recorder.RecordNextFrame();
		}
		// Moved to a state matching no recorded frame, so the restore check below can tell saved
		// values from played-back ones.
		board.position = new Vector3(50, 5, 0);
		arrow.localPosition = new Vector3(0, 7, 0);
		arrow.gameObject.SetActive(true);

		// SaveObjects keeps this state before playback, and RestoreObjects brings it back
		// afterwards.
		recorder.SaveObjects();
		Game.playbackModeActive = true;
		try {
			// The first playback step shows frame 0: board at the origin, arrow at local (0, 1, 0)
			// and active.
			EngineLoop.Step(1f / 60f);
			Assert.Equal(new Vector3(0, 0, 0), board.position);
			Assert.Equal(new Vector3(0, 1, 0), arrow.localPosition);
			Assert.True(arrow.gameObject.activeSelf);
			EngineLoop.Step(1f / 60f);
			// The arrow's local place is played back, not its world place.
			Assert.Equal(new Vector3(1, 2, 0), arrow.position);
			Assert.False(arrow.gameObject.activeSelf);
		} finally {
			// The flag is static, so it is cleared even when an assertion fails, keeping later
			// tests out of playback mode.
			Game.playbackModeActive = false;
		}

		recorder.RestoreObjects();
		Assert.Equal(new Vector3(50, 5, 0), board.position);
		Assert.Equal(new Vector3(0, 7, 0), arrow.localPosition);
		Assert.True(arrow.gameObject.activeSelf);
	}

	[Fact]
	public void EditorSpawnPointsHidesItsAreaAndRingsItWithPointsOnTheGround() {
		// The host's level: its spawn area reaches 70 from the start each way, within the ground (edge 80, top 1).
		Program.RegisterScenes();
		// Scenes are registered first so the scene can be loaded by name.
		SceneManager.LoadScene("Level_SkatePark");
		EditorSpawnPoints tool = Object.FindObjectOfType<EditorSpawnPoints>();
		Assert.False(tool.GetComponent<MeshRenderer>().enabled);
		SpawnPoint[] points = Object.FindObjectOfType<SpawnPointController>().GetComponentsInChildren<SpawnPoint>();
		// Every 7 (a twentieth of an edge) along each edge (the corners twice).
		Assert.Equal(84, points.Length);
		foreach (SpawnPoint point in points) {
			Vector3 p = point.transform.position;
			// Every point is at y 1.1, 0.1 above the ground top of 1, and on the square of
			// half-side 70, so the larger of |x| and |z| is 70.
			Assert.Equal(1.1f, p.y, 4);
			Assert.Equal(70f, Mathf.Max(Mathf.Abs(p.x), Mathf.Abs(p.z)), 4);
		}

		// Made again, they replace the ones before.
		tool.CreateSpawnPoints();
		// The earlier points compare equal to null, so they were destroyed rather than kept beside
		// the new ones, and the count stays 84.
		Assert.True(points[0] == null);
		Assert.Equal(84, tool.GetComponentsInChildren<SpawnPoint>().Length);
	}
}
