using System;
using System.IO;
using UnityEditor;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The jobs, on the example's scene of two portals: A at the origin facing +z, B at (10, 0, 0) facing +x.
public class JobTests {
	Portal[] portals = Program.Pair();

	public JobTests() {
		Engine.Clear();
		portals = Program.Pair();
	}

	// A cube sent from z towards A at speed, run for some frames.
	PortalableObject Cube(float z, float speed, int frames, bool gravity = false) {
		var cube = Program.Cube(new Vector3(0, 0, z), new Vector3(0, 0, -speed));
		cube.rigidbody.useGravity = gravity;
		GameManager.selectedObject = cube.gameObject;
		Engine.Run(frames);
		return cube;
	}

	[Fact]
	public void J1_CarriesCubeThroughAndRemovesClone() {
		var cube = Cube(1.5f, 8, 4);
		Assert.True(cube.Other.transform.position.x < 10);
		Engine.Run(6);
		Assert.True(cube.transform.position.x > 10);
		Assert.Equal(8, Vector3.Dot(cube.rigidbody.velocity, portals[1].transform.forward), 3);
		Assert.True(cube.Other.transform.position.z < 0);
		Engine.Run(10);
		Assert.False(cube.Other);
	}

	[Fact]
	public void J2_StepOverTriggerIsCaughtByRay() {
		Assert.True(Cube(1.6f, 150, 1).transform.position == new Vector3(11.4f, 0, 0));
	}

	[Fact]
	public void J3_GravityIsBlendedNearPortalAndRestoredAfter() {
		var cube = Cube(1.5f, 8, 5, true);
		float fall = cube.rigidbody.velocity.y;
		Engine.Run(1);
		Assert.False(cube.rigidbody.useGravity);
		Assert.Equal(fall - 9.81f * 0.02f, cube.rigidbody.velocity.y, 4);
		Engine.Run(20);
		Assert.True(cube.rigidbody.useGravity);
	}

	[Fact]
	public void J3_NoGravityStaysOffAfterPortal() {
		var box = Program.Box("Cube", new Vector3(0, 0, 1.5f), new Vector3(1, 1, 1)).gameObject;
		box.AddComponent<Rigidbody>().useGravity = false;
		box.AddComponent<Renderer>();
		var cube = box.AddComponent<PortalableObject>();
		cube.SetVelocity(new Vector3(0, 0, -8));
		Engine.Run(30);
		Assert.False(cube.rigidbody.useGravity);
	}

	[Fact]
	public void J4_BlockedCloneStopsCube() {
		Program.Box("Block", new Vector3(8.5f, 0, 0), new Vector3(1, 3, 3));
		var cube = Cube(1.1f, 4, 3);
		Assert.True(cube.rigidbody.velocity == Vector3.zero);
		Assert.True(cube.transform.position == portals[1].PortalVector(cube.Other.transform.position));
	}

	[Fact]
	public void J5_SetVelocityReachesClone() {
		var cube = Cube(1.5f, 8, 5);
		cube.SetVelocity(new Vector3(0, 1, -3));
		Assert.True(cube.Other.rigidbody.velocity == new Vector3(3, 1, 0));
	}

	[Fact]
	public void J6_MaterialClipsAtCurrentPortalOnly() {
		var cube = Cube(1.5f, 8, 5);
		Assert.True(cube.renderer.material.GetVector("_planeNorm") == new Vector3(0, 0, -1));
		Engine.Run(20);
		Assert.True(cube.renderer.material.GetVector("_planeNorm") == Vector3.zero);
	}

	[Fact]
	public void J7_SelectionPassesToClone() {
		var cube = Cube(1.5f, 8, 10);
		Assert.Equal(cube.Other.gameObject, GameManager.selectedObject);
	}

	[Fact]
	public void J8_MovedPortalReplacesClone() {
		var cube = Cube(1.5f, 8, 5);
		portals[0].transform.position = new Vector3(0, 0.2f, 0);
		Engine.Run(1);
		Assert.True(cube.Other.transform.position == portals[0].PortalVector(cube.transform.position));
	}

	[Fact]
	public void J9_AudioBlocksContinueSines() {
		var audio = new GameObject("Audio").AddComponent<AudioTest>();
		audio.frequencies = new float[] { 440, 660 };
		Engine.Run(1);
		var block = new float[8];
		audio.OnAudioFilterRead(block, 1);
		for (int i = 0; i < 8; i++)
			Assert.Equal(Math.Sin(2 * Math.PI * 440 * (1024 + i) / 44100) + Math.Sin(2 * Math.PI * 660 * (1024 + i) / 44100), block[i], 3);
		Assert.True(audio.GetComponent<AudioSource>().isPlaying);
		audio.frequencies = new float[3];
		Engine.Run(1);
		Assert.Equal(new float[3], audio.offsets);
	}

	[Fact]
	public void J10_BodyPassesWallKeepingVelocities() {
		var body = Program.Box("Body", new Vector3(30, 0, 3), new Vector3(1, 1, 1)).gameObject.AddComponent<Rigidbody>();
		body.useGravity = false;
		body.gameObject.AddComponent<CollisionTest>();
		Program.Box("Wall", new Vector3(30, 0, 0), new Vector3(4, 4, 0.5f));
		Engine.Run(20);
		Assert.True(body.transform.position.z < -1);
		Assert.True(body.velocity == new Vector3(0, 0, -20) && body.angularVelocity == Vector3.zero);
	}

	[Fact]
	public void J11_RotatesWithTime() {
		var rotating = new GameObject("Rotating").AddComponent<Rotating>();
		Engine.Run(7);
		Assert.True(rotating.transform.up == new Vector3(0, (float)Math.Cos(Math.Sin(Time.time * 0.1) * 2 * Math.PI), (float)Math.Sin(Math.Sin(Time.time * 0.1) * 2 * Math.PI)));
	}

	[Fact]
	public void J12_PortalInspectorListsFields() {
		var editor = Editor.CreateEditor(portals[0]);
		var text = new StringWriter();
		Console.SetOut(text);
		editor.OnInspectorGUI();
		Assert.IsType<PortalEditorHelper>(editor);
		Assert.Equal("MyTarget: B (Portal)", text.ToString().Trim());
	}

	[Fact]
	public void PortalMapsToTurnedAndScaledTarget() {
		portals[1].transform.localScale = new Vector3(2, 2, 2);
		Portal a = portals[0];
		Assert.True(a.IsFacing(new Vector3(5, 0, 2)) && a.DistanceFrom(new Vector3(5, 0, 2)) == 2);
		Assert.True(!a.IsFacing(new Vector3(0, 0, -1)) && a.DistanceFrom(new Vector3(0, 0, -1)) == -1);
		Assert.True(a.PortalDir(new Vector3(0, 0, -1)) == new Vector3(1, 0, 0) && a.PortalScalar(1) == 2);
		Assert.True(a.PortalVector(new Vector3(1, 0, -0.5f)) == new Vector3(11, 0, 2));
		var t = new GameObject("T").transform;
		a.PortalTransform(Program.Box("F", new Vector3(1, 0, -0.5f), Vector3.zero).transform, t);
		Assert.True(t.position == new Vector3(11, 0, 2) && t.forward == new Vector3(-1, 0, 0) && t.localScale == new Vector3(2, 2, 2));
	}
}
