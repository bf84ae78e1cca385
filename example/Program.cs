/*
 * The start: builds scenes of the project's scripts in code, runs their frames on the engine's
 * stand-in (stubs/UnityEngine) and prints what each script did.
 */
using System;
using UnityEngine;
using UnityEditor;

public static class Program {
	public static BoxCollider Box(string name, Vector3 position, Vector3 size) {
		var box = new GameObject(name).AddComponent<BoxCollider>();
		box.transform.position = position;
		box.size = size;
		return box;
	}

	// A at the origin facing +z, B at (10, 0, 0) facing +x, each with a trigger box.
	public static Portal[] Pair() {
		var portals = new Portal[2];
		for (int i = 0; i < 2; i++) {
			var trigger = Box(i == 0 ? "A" : "B", new Vector3(10 * i, 0, 0), new Vector3(3, 3, 1));
			trigger.isTrigger = true;
			trigger.transform.rotation = Quaternion.Euler(0, 90 * i, 0);
			portals[i] = trigger.gameObject.AddComponent<Portal>();
		}
		portals[0].MyTarget = portals[1];
		portals[1].MyTarget = portals[0];
		return portals;
	}

	public static PortalableObject Cube(Vector3 position, Vector3 velocity) {
		var box = Box("Cube", position, new Vector3(1, 1, 1));
		box.gameObject.AddComponent<Renderer>();
		var cube = box.gameObject.AddComponent<PortalableObject>();
		cube.SetVelocity(velocity);
		return cube;
	}

	static string Show(PortalableObject o) {
		return o ? o.gameObject + " at " + o.transform.position + " moving " + o.rigidbody.velocity : "none";
	}

	public static void Main() {
		Console.WriteLine("Cube through the portals, selected:");
		Portal[] portals = Pair();
		PortalableObject cube = Cube(new Vector3(0, 0.5f, 3), new Vector3(0, 0, -8));
		GameManager.selectedObject = cube.gameObject;
		var body = Box("Body", new Vector3(30, 0, 3), new Vector3(1, 1, 1)).gameObject;
		body.AddComponent<Rigidbody>().useGravity = false;
		body.AddComponent<CollisionTest>();
		Box("Wall", new Vector3(30, 0, 0), new Vector3(4, 4, 0.5f));
		var rotating = new GameObject("Rotating").AddComponent<Rotating>();
		var audio = new GameObject("Audio").AddComponent<AudioTest>();
		audio.frequencies = new float[] { 440, 660 };
		for (int f = 1; f <= 30; f++) {
			if (f == 15) {
				portals[0].transform.position += new Vector3(0, 0.2f, 0);
				Console.WriteLine("Portal A moved up by 0.2");
			}
			if (f == 16) {
				cube.SetVelocity(new Vector3(0, 0, -6));
				Console.WriteLine("SetVelocity (0, 0, -6): clone {0}", Show(cube.Other));
			}
			Engine.Run(1);
			if (f >= 12)
				Console.WriteLine("{0}: {1}, gravity {2}, _planePos {3} | clone: {4} | selected: {5}", f, Show(cube), cube.rigidbody.useGravity,
					cube.renderer.material.GetVector("_planePos"), Show(cube.Other), GameManager.selectedObject ? GameManager.selectedObject.name : "none");
		}
		Console.WriteLine("Body through the wall: at {0}, velocity {1}, angular {2}", body.transform.position, body.GetComponent<Rigidbody>().velocity, body.GetComponent<Rigidbody>().angularVelocity);
		Console.WriteLine("Rotating at time {0:F2}: up {1}", Time.time, rotating.transform.up);
		Console.WriteLine("Audio: source playing {0}, phases {1:F2} and {2:F2}", audio.GetComponent<AudioSource>().isPlaying, audio.offsets[0], audio.offsets[1]);

		Engine.Clear();
		Pair();
		cube = Cube(new Vector3(0, 0, 1.6f), new Vector3(0, 0, -150));
		cube.rigidbody.useGravity = false;
		Engine.Run(1);
		Console.WriteLine("A step over A's trigger: {0}", Show(cube));

		Engine.Clear();
		portals = Pair();
		Box("Block", new Vector3(8.5f, 0, 0), new Vector3(1, 3, 3));
		cube = Cube(new Vector3(0, 0, 1.1f), new Vector3(0, 0, -4));
		cube.rigidbody.useGravity = false;
		Engine.Run(3);
		Console.WriteLine("Clone blocked behind B: {0} | clone {1}", Show(cube), Show(cube.Other));

		Console.WriteLine("Inspector of portal A:");
		Editor.CreateEditor(portals[0]).OnInspectorGUI();
	}
}
