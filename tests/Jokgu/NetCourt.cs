using System;
using JalbeVio.Anim;
using JalbeVio.Steering;
using MelvoNia;
using UnityEngine;

/// <summary>
/// What the Jokgu and Futvolley prefabs carry (engine data), given here to blank placeholders or to
/// objects built in the scene: the floors the ball tells apart by layer, the avatars' bodies with the
/// animator states their actions wait on, the ball's sphere and the meshes of its shadow and
/// trajectory. The two modes lay out the same court with their own marker names.
/// </summary>
public static class NetCourt
{
	/// <summary>
	/// The ball's shadow and trajectory prefabs: a mesh to draw with.
	/// </summary>
	public static readonly string[] s_BallArt = { "Prefabs/Gameplay/Target/BallShadow", "Prefabs/Gameplay/Target/TrajectoryRenderer", "Prefabs/Gameplay/Target/TrajectoryShadow" };

	/// <summary>
	/// A named child at this world position, with the components the code reads.
	/// </summary>
	public static GameObject Piece(GameObject parent, string name, Vector3 position, params Type[] components)
	{
		GameObject piece = new GameObject(name);
		if (parent != null) piece.transform.parent = parent.transform;
		piece.transform.position = position;
		foreach (Type t in components) piece.AddComponent(t);
		return piece;
	}

	/// <summary>
	/// A floor on this layer from one x to the other across the court's width, its top at y = 0.
	/// </summary>
	public static void Floor(GameObject parent, int layer, float fromX, float toX)
	{
		GameObject floor = Piece(parent, "Floor " + layer, new Vector3((fromX + toX) / 2f, -0.5f, 0f), typeof(BoxCollider));
		floor.layer = layer;
		floor.GetComponent<BoxCollider>().size = new Vector3(toX - fromX, 1f, 20f);
	}

	/// <summary>
	/// The shadow's and trajectory's meshes.
	/// </summary>
	public static void BallArt()
	{
		foreach (string path in s_BallArt)
		{
			GameObject prefab = (GameObject)Resources.Load(path);
			if (prefab.GetComponent<MeshRenderer>() == null) prefab.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Diffuse"));
			if (prefab.GetComponent<MeshFilter>() == null) prefab.AddComponent<MeshFilter>();
		}
	}

	/// <summary>
	/// The ball: a small sphere with the bouncy material its prefab carries, and its body.
	/// </summary>
	public static void Ball(GameObject ball)
	{
		SphereCollider sphere = ball.AddComponent<SphereCollider>();
		sphere.radius = 0.1f;
		sphere.material = new PhysicMaterial { bounciness = 0.6f, dynamicFriction = 0.2f };
		ball.AddComponent<Rigidbody>();
	}

	/// <summary>
	/// The target an avatar aims with, and the bounce it predicts: each drawn with a material.
	/// </summary>
	public static void Target(GameObject target)
	{
		target.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Diffuse"));
		Piece(target, "BounceTarget", target.transform.position, typeof(MeshRenderer)).renderer.sharedMaterial = new Material(Shader.Find("Diffuse"));
	}

	/// <summary>
	/// An avatar's body: kept off the physics, steered, its controller marker and body mesh, the
	/// node the ball is held at, and an animator: its states, tagged with their names and a second
	/// long, are entered while "animatorState" holds their index; while it holds a value with no
	/// state of its own (null: the pass or shot), the state of the pass or shot "passShootType"
	/// names. Without states the animator stays in its empty entry state.
	/// </summary>
	public static void Body(GameObject body, string[] states = null, string[] passShootTypes = null)
	{
		RuntimeAnimatorController controller = new RuntimeAnimatorController();
		for (int i = 0; states != null && i < states.Length; ++i)
			if (states[i] != null) controller.states.Add(new RuntimeAnimatorController.State { name = states[i], tag = states[i], conditionParameter = "animatorState", conditionValue = i });
		for (int i = 0; passShootTypes != null && i < passShootTypes.Length; ++i)
			controller.states.Add(new RuntimeAnimatorController.State { name = passShootTypes[i], tag = passShootTypes[i], conditionParameter = "passShootType", conditionValue = i });
		body.AddComponent<Animator>().runtimeAnimatorController = controller;
		body.AddComponent<Mecanimator>();
		body.AddComponent<Vehicle>();
		body.AddComponent<Rigidbody>().isKinematic = true;
		Piece(body, "HumanController", body.transform.position, typeof(HumanControllerFader));
		Piece(body, "Man_Body", body.transform.position, typeof(MeshRenderer));
		Piece(body, "BipedMan", body.transform.position);
		Piece(body, "Ball_Node_Translate", body.transform.position + new Vector3(0f, 1f, 0.3f));
	}
}
