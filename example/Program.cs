// The start: scenes built in code, run on the engine's stand-in and printed.
using System;
using UnityEditor;
using UnityEngine;

public static class Program {
	/// <summary>
	/// Makes a new object carrying a box collider at the given place and size; the portals, the
	/// cube, the body and the wall are all built on it.
	/// </summary>
	public static BoxCollider Box(string name, Vector3 position, Vector3 size) {
		var box = new GameObject(name).AddComponent<BoxCollider>();
		box.transform.position = position;
		box.size = size;
		return box;
	}

	// A at the origin facing +z, B at (10, 0, 0) facing +x, each with a trigger.
	public static Portal[] Pair() {
		var portals = new Portal[2];
		for (int i = 0; i < 2; i++) {
			var trigger = Box(i == 0 ? "A" : "B", new Vector3(10 * i, 0, 0), new Vector3(3, 3, 1));
			trigger.isTrigger = true;
			trigger.transform.rotation = Quaternion.Euler(0, 90 * i, 0);
			portals[i] = trigger.gameObject.AddComponent<Portal>();
		}
		// Linking both ways means whatever enters either portal's front leaves by the other.
		portals[0].MyTarget = portals[1];
		portals[1].MyTarget = portals[0];
		return portals;
	}

	public static PortalableObject Cube(Vector3 position, Vector3 velocity) {
		var box = Box("Cube", position, new Vector3(1, 1, 1));
		// The Renderer is added before PortalableObject because the stub wakes a behaviour inside
		// AddComponent, so the renderer is already present when its Awake and OnEnable run.
		box.gameObject.AddComponent<Renderer>();
		var cube = box.gameObject.AddComponent<PortalableObject>();
		cube.SetVelocity(velocity);
		return cube;
	}

	// A body with a CollisionTest, sent at a wall.
	public static Rigidbody Body() {
		var body = Box("Body", new Vector3(30, 0, 3), new Vector3(1, 1, 1)).gameObject.AddComponent<Rigidbody>();
		body.useGravity = false;
		body.gameObject.AddComponent<CollisionTest>();
		Box("Wall", new Vector3(30, 0, 0), new Vector3(4, 4, 0.5f));
		return body;
	}

	/// <summary>
	/// An object that is null or destroyed prints as none, through the engine's bool conversion.
	/// </summary>
	static string Show(PortalableObject o) => o ? o.transform.position + " " + o.rigidbody.velocity : "none";

	public static void Main() {
		Portal[] portals = Pair();
		// At 8 per second the cube moves 0.16 a frame toward A; with half-depths of 0.5 each, its
		// box, left alone, first overlaps A's trigger once z is at most 1, near frame 13.
		PortalableObject cube = Cube(new Vector3(0, 0.5f, 3), new Vector3(0, 0, -8));
		GameManager.selectedObject = cube.gameObject;
		Rigidbody body = Body();
		var rotating = new GameObject("Rotating").AddComponent<Rotating>();
		var audio = new GameObject("Audio").AddComponent<AudioTest>();
		audio.frequencies = new float[] { 440, 660 };
		Console.WriteLine("Frame: cube, gravity, _planePos | clone | selected; A moves at 15, SetVelocity at 16");
		for (int f = 1; f <= 30; f++) {
			if (f == 15) portals[0].transform.position += new Vector3(0, 0.2f, 0);
			if (f == 16) cube.SetVelocity(new Vector3(0, 0, -6));
			Engine.Run(1);
			if (f > 11) Console.WriteLine("{0}: {1} {2} {3} | {4} | {5}", f, Show(cube), cube.rigidbody.useGravity, cube.renderer.material.GetVector("_planePos"),
				Show(cube.Other), GameManager.selectedObject ? GameManager.selectedObject.name : "none");
		}
		Console.WriteLine("Body: {0} {1}; rotating up: {2}; audio: {3} {4}", body.velocity, body.angularVelocity, rotating.transform.up,
			audio.GetComponent<AudioSource>().isPlaying, string.Join(" ", audio.offsets));

		// CreateEditor uses a class marked CustomEditor for Portal when the assembly has one,
		// otherwise the base Editor.
		Editor.CreateEditor(portals[0]).OnInspectorGUI();
	}
}
