/*
 * Tests the singleton support, the Finder root registry and the Scene hierarchy helpers.
 * SingletonTests builds Singleton<T> instances from creators pushed to SingletonConstructor and
 * checks MonoBehaviourSingleton components. Its Dispose kills the Probe and Nothing instances so
 * their creator results do not leak into other tests. FinderTests searches small hand-built
 * hierarchies and the root registry, which it clears on Dispose. SceneTests spreads layers and
 * render queues down a renderer hierarchy.
 */
using System;
using JalbeVio;
using JalbeVio.Pause;
using UnityEngine;
using Xunit;

public class SingletonTests : ManagerScene
{
	/// <summary>
	/// Its static counters count creator calls and Initialize calls; m_FromInitialize captures
	/// Instance as read inside Initialize.
	/// </summary>
	class Probe : Singleton<Probe>
	{
		public static int s_Built, s_Initialized;
		public Probe m_FromInitialize;
		public override void Initialize() { s_Initialized++; m_FromInitialize = Instance; }
	}

	/// <summary>
	/// Used with a creator that returns null, to show a null result is kept rather than retried.
	/// </summary>
	class Nothing : Singleton<Nothing> { }

	class Solo : MonoBehaviourSingleton<Solo> { }

	class Other : MonoBehaviour { }

	[Fact]
	public void AManagerIsBuiltOnceAndRootedUnderCoreSystemsUntilKilled()
	{
		// The first access builds the manager on a GameObject named after its type, parented under
		// the CoreSystems root and registered as its own root.
		PauseManager pause = Singleton<PauseManager>.Instance;

		Assert.Same(pause, PauseManager.Instance);
		Assert.Equal("PauseManager", pause.GameObject.name);
		Assert.Same(Finder.FindRoot("CoreSystems"), pause.GameObject.transform.parent);
		Assert.Same(pause.GameObject.transform, Finder.FindRoot("PauseManager"));

		Singleton<PauseManager>.KillInstance();
		// After KillInstance, the next access builds a new instance.
		Assert.NotSame(pause, Singleton<PauseManager>.Instance);
	}

	[Fact]
	public void AnInstanceNeedsACreatorIsInitializedOnceAndANullResultIsKept()
	{
		// With no creator pushed, Instance is null and nothing is recorded for the type.
		Assert.Null(Singleton<Probe>.Instance);
		Assert.False(SingletonConstructor.ContainsInstance(typeof(Probe)));

		SingletonConstructor.PushCreatorTable(typeof(Probe), () => { Probe.s_Built++; return new Probe(); });
		Probe probe = Singleton<Probe>.Instance;
		// Instance read during Initialize already returns the new object, so it is stored before
		// Initialize runs.
		Assert.Same(probe, probe.m_FromInitialize);
		Assert.Same(probe, Singleton<Probe>.Instance);
		Assert.Equal(1, Probe.s_Built);
		Assert.Equal(1, Probe.s_Initialized);

		int calls = 0;
		SingletonConstructor.PushCreatorTable(typeof(Nothing), () => { calls++; return null; });
		// The second read must not call the creator again: the null from the first call is kept.
		Assert.Null(Singleton<Nothing>.Instance);
		Assert.Null(Singleton<Nothing>.Instance);
		Assert.Equal(1, calls);
	}

	[Fact]
	public void AMonoBehaviourSingletonRemovesADuplicateComponentAndIsMadeOnDemand()
	{
		Solo placed = new GameObject("Placed").AddComponent<Solo>();
		Assert.Same(placed, Solo.Instance);

		GameObject shared = new GameObject("Shared");
		shared.AddComponent<Other>();
		// Shared also holds another component, so only the duplicate Solo is destroyed and the
		// GameObject survives.
		Solo duplicate = shared.AddComponent<Solo>();
		Assert.False(duplicate);
		Assert.True(shared);

		UnityEngine.Object.DestroyImmediate(placed.gameObject);
		Solo made = Solo.Instance;
		Assert.NotSame(placed, made);
		// An instance made on demand gets a new GameObject named with the type's full name.
		Assert.Equal(typeof(Solo).ToString(), made.name);
		// Unlike the duplicate on Shared, a Solo added to a fresh GameObject while one exists is
		// expected to throw UnityException.
		Assert.Throws<UnityException>(() => new GameObject("Late").AddComponent<Solo>());
	}

	public override void Dispose()
	{
		Singleton<Probe>.KillInstance();
		Singleton<Nothing>.KillInstance();
		base.Dispose();
	}
}

public class FinderTests : StandInScene
{
	class Hub : MonoBehaviourManagerBase<Hub> { }

	static Transform Node(string name, Transform parent)
	{
		Transform t = new GameObject(name).transform;
		t.parent = parent;
		return t;
	}

	[Fact]
	public void SearchesGoDepthFirstDownAndAlongParentsOrSiblingsUp()
	{
		Transform root = Node("Root", null), a = Node("A", root), b = Node("B", root);
		// Builds Root with children A, B and a second Target; A holds Target and B holds X, so a
		// depth-first search reaches A's Target before Root's later one.
		Transform deep = Node("Target", a), x = Node("X", b), late = Node("Target", root);

		Assert.Same(deep.gameObject, Finder.FindGameObject(root, "Target"));
		// The C variants match by substring, so "arg" finds "Target".
		Assert.Same(deep.gameObject, Finder.FindGameObjectC(root, "arg"));
		Assert.Equal(new[] { deep.gameObject, late.gameObject }, Finder.FindGameObjectsC(root, "Target"));
		Assert.Same(root.gameObject, Finder.FindGameObject((GameObject)null, "Root"));
		// The start node itself is searched only when the third argument is true; with a null
		// start the scene roots are searched.
		Assert.Null(Finder.FindGameObject(root, "Root"));
		Assert.Same(root.gameObject, Finder.FindGameObject(root, "Root", true));

		// The upward search checks siblings on the way up, so it finds A from X through its parent
		// B.
		Assert.Same(a.gameObject, Finder.FindGameObjectUpward(x.gameObject, "A"));
		// The straight search only walks up the parent chain, and it checks the start node only
		// when the flag is true.
		Assert.Null(Finder.FindGameObjectUpwardStraight(x, "A", false));
		Assert.Same(root.gameObject, Finder.FindGameObjectUpwardStraight(x, "Root", false));
		Assert.Null(Finder.FindGameObjectUpwardStraight(x, "X", false));
		Assert.Same(x.gameObject, Finder.FindGameObjectUpwardStraight(x, "X", true));
		// Root plus its five descendants.
		Assert.Equal(6, Finder.CountNodesRecursively(root));
	}

	[Fact]
	public void RootsComeFromTheRegistryThenTheSceneThenANewObject()
	{
		Transform level = new GameObject("Level").transform;
		level.position = new Vector3(5, 0, 0);
		Assert.Same(level, Finder.FindRoot("Level"));
		Transform copy = Finder.CreateRoot("Level");
		// CreateRoot's copy does not replace the object already found for the name.
		Assert.Same(level, Finder.FindRoot("Level"));

		Transform child = new GameObject("Child").transform;
		child.localPosition = new Vector3(1, 0, 0);
		Finder.PushToRoot("Level", child);
		// PushToRoot keeps the local position, so world x = 5 + 1 = 6.
		Assert.Equal(new Vector3(6, 0, 0), child.position);

		Finder.DestroyRoot("Level");
		Assert.False(level);
		// Once the first Level is destroyed, the copy is found; an unknown name gets a new object.
		Assert.Same(copy, Finder.FindRoot("Level"));
		Transform fresh = Finder.FindRoot("Fresh");
		Assert.Equal("Fresh", fresh.name);

		Hub hub = new GameObject("Hub").AddComponent<Hub>();
		Assert.Same(Finder.FindRoot("CoreSystems"), hub.transform.parent);
		Assert.Same(hub.transform, Finder.FindRoot("Hub"));
		UnityEngine.Object.DestroyImmediate(hub.gameObject);
		// After the hub is destroyed, FindRoot returns a different transform for its name.
		Assert.NotSame(hub.transform, Finder.FindRoot("Hub"));
	}

	public override void Dispose()
	{
		Finder.ClearRoots();
		base.Dispose();
	}
}

public class SceneTests : StandInScene
{
	static Transform Node(string name, Transform parent)
	{
		GameObject go = new GameObject(name);
		// Each node gets a renderer with a material so render queues can be set on it.
		go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Diffuse"));
		go.transform.parent = parent;
		return go.transform;
	}

	[Fact]
	public void LayersAndRenderQueuesSpreadDownTheHierarchy()
	{
		Transform root = Node("Root", null), child = Node("Child", root), grandChild = Node("GrandChild", child);
		// The inactive child is still expected to get the layer below.
		child.gameObject.SetActive(false);

		Scene.SetPhysicLayer("SceneTestsBall", 9);
		// The second mapping for the same name leaves the layer at 9.
		Scene.SetPhysicLayer("SceneTestsBall", 3);
		Scene.SetLayerRecursively(root, "SceneTestsBall");
		Assert.Equal(new[] { 9, 9, 9 }, new[] { root.gameObject.layer, child.gameObject.layer, grandChild.gameObject.layer });
		Assert.Throws<ArgumentException>(() => Scene.SetLayerRecursively(root, "SceneTestsUndefined"));

		// Each level down adds one: 3000, 3001, 3002.
		Scene.SetRenderQueueRecursively(root, 3000);
		Assert.Equal(3000, root.renderer.material.renderQueue);
		Assert.Equal(3001, child.renderer.material.renderQueue);
		Assert.Equal(3002, grandChild.renderer.material.renderQueue);
	}
}
