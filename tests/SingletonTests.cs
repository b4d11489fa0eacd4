/*
 * Tests check how the singleton base resolves Instance: a component already in the scene comes
 * first, then the prefab named by the Prefab attribute, and otherwise a new object named after the
 * type. Each test resets the engine loop and registers an empty scene, which allows scene loads
 * and keeps state from carrying between tests.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class SingletonInScene : GameEngineSingleton<SingletonInScene> { }
[Prefab("SingletonFromPrefab")]
public class SingletonFromPrefab : GameEngineSingleton<SingletonFromPrefab> { public bool fromPrefab; }
public class SingletonCreated : GameEngineSingleton<SingletonCreated> { }
[SceneLoadShouldDestroyInstance]
public class SingletonPerScene : GameEngineSingleton<SingletonPerScene> { }
public class SingletonTwice : GameEngineSingleton<SingletonTwice> { }

public class SingletonTests {
	public SingletonTests() {
		EngineLoop.Reset();
		EngineLoop.RegisterScene("Empty", () => { });
	}

	[Fact]
	public void InstanceFindsTheSceneObjectElseThePrefabElseCreatesOne() {
		SingletonInScene placed = new GameObject("Placed").AddComponent<SingletonInScene>();
		Assert.Same(placed, SingletonInScene.Instance);

		// fromPrefab is true only on the prefab's copy, which shows the prefab path was taken.
		Assert.True(SingletonFromPrefab.Instance.fromPrefab);

		SingletonCreated created = SingletonCreated.Instance;
		Assert.Equal("SingletonCreated", created.gameObject.name);
		Assert.Same(created, GameEngineSingleton<SingletonCreated>.Instance);
	}

	[Fact]
	public void InstanceSurvivesASceneLoadUnlessMarked() {
		SingletonCreated kept = SingletonCreated.Instance;
		SingletonPerScene perScene = SingletonPerScene.Instance;
		SceneManager.LoadScene("Empty");
		EngineLoop.Step(1f / 60f);
		Assert.True(kept != null);
		// The marked instance is destroyed by the load, so Instance then yields a different
		// object.
		Assert.True(perScene == null);
		Assert.NotSame(perScene, SingletonPerScene.Instance);
	}

	[Fact]
	public void TwoInstancesThrow() {
		new GameObject("A").AddComponent<SingletonTwice>();
		new GameObject("B").AddComponent<SingletonTwice>();
		// Two live components of one type make Instance throw rather than pick one.
		Assert.Throws<Exception>(() => SingletonTwice.Instance);
	}
}
