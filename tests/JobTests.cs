/*
 * xUnit tests that build scenes on the stub engine, run frames and check portal crossings, clones,
 * gravity, audio, rotation, a wall and the inspector. The constructor clears the engine's static
 * objects, contacts and time and makes a fresh portal pair, as that state would otherwise leak
 * between tests.
 */
using System;
using UnityEditor;
using UnityEngine;
using Xunit;

public class JobTests {
	Portal[] portals;

	public JobTests() {
		Engine.Clear();
		portals = Program.Pair();
	}

	PortalableObject Cube(float z, float speed, int frames) {
		var cube = Program.Cube(new Vector3(0, 0, z), new Vector3(0, 0, -speed));
		GameManager.selectedObject = cube.gameObject;
		Engine.Run(frames);
		return cube;
	}

	[Fact]
	public void CubeComesOutOfBWithSelectionOnCloneThenCloneGoes() {
		var cube = Cube(1.5f, 8, 10);
		Assert.True(cube.transform.position.x > 10 && cube.rigidbody.velocity.x > 7.99f && cube.Other.transform.position.z < 0);
		Assert.Equal(cube.Other.gameObject, GameManager.selectedObject);
		Engine.Run(10);
		Assert.False(cube.Other);
	}

	[Fact]
	public void StepOverTriggerOrCrossingWithinOneStepIsPorted() {
		// One step at 150 moves the cube from z = 1.6 to -1.4, never overlapping the trigger, yet
		// mapped through A that point lands at x = 10 + 1.4 = 11.4.
		Assert.Equal(11.4f, Cube(1.6f, 150, 1).transform.position.x, 3);
		// At 80 the first step goes from 1.5 to -0.1, crossing A's plane inside one step.
		Assert.True(Cube(1.5f, 80, 2).transform.position.x > 10);
	}

	[Fact]
	public void GravityIsForcedNearPortalAndRestoredAfter() {
		var cube = Cube(1.5f, 8, 5);
		float fall = cube.rigidbody.velocity.y;
		Engine.Run(1);
		// Gravity is off, yet the y velocity still drops by 9.81 × 0.02 = 0.1962 in that frame.
		Assert.True(!cube.rigidbody.useGravity && Math.Abs(fall - 9.81f * 0.02f - cube.rigidbody.velocity.y) < 1e-4);
		Engine.Run(20);
		Assert.True(cube.rigidbody.useGravity);
	}

	[Fact]
	public void BlockedCloneStopsCubeUntilTheBlockGoes() {
		var block = Program.Box("Block", new Vector3(8.5f, 0, 0), new Vector3(1, 3, 3));
		var cube = Cube(1.1f, 4, 3);
		Assert.True(cube.rigidbody.velocity == Vector3.zero && cube.transform.position == portals[1].PortalVector(cube.Other.transform.position));
		Engine.Run(1);
		block.transform.position += new Vector3(0, 9, 0);
		Engine.Run(1);
		cube.rigidbody.velocity = new Vector3(0, 0, -1);
		Engine.Run(1);
		Assert.Equal(-1, cube.rigidbody.velocity.z, 3);
	}

	[Fact]
	public void VelocityClipPlaneAndMovedPortalReachTheClone() {
		var cube = Cube(1.5f, 8, 5);
		Assert.True(cube.renderer.material.GetVector("_planeNorm") == new Vector3(0, 0, -1));
		cube.SetVelocity(new Vector3(0, 1, -3));
		// A's turn maps z = -3 to x = +3 and keeps y, so the clone gets (3, 1, 0).
		Assert.True(cube.Other.rigidbody.velocity == new Vector3(3, 1, 0));
		portals[0].transform.position = new Vector3(0, 0.2f, 0);
		Engine.Run(1);
		Assert.True(cube.Other.transform.position == portals[0].PortalVector(cube.transform.position));
		Engine.Run(30);
		Assert.True(cube.renderer.material.GetVector("_planeNorm") == Vector3.zero);
	}

	[Fact]
	public void AudioBlocksContinueTheSinesAndResizeResets() {
		var audio = new GameObject("Audio").AddComponent<AudioTest>();
		audio.frequencies = new float[] { 440, 660 };
		Engine.Run(2);
		var block = new float[18];
		audio.OnAudioFilterRead(block, 2);
		audio.OnAudioFilterRead(block, 2);
		// Two engine frames of 1024 mono samples give 2048, then each 18-float stereo block adds
		// 9, so block[17] of the second call is sample 2048 + 17 = 2065.
		double t = 2 * Math.PI * 2065 / 44100;
		Assert.Equal(Math.Sin(440 * t) + Math.Sin(660 * t), block[17], 3);
		audio.frequencies = new float[3];
		Engine.Run(1);
		Assert.Equal(new float[3], audio.offsets);
	}

	[Fact]
	public void BodyPassesWallKeepingVelocities() {
		var body = Program.Body();
		Engine.Run(20);
		Assert.True(body.transform.position.z < -1 && body.velocity == new Vector3(0, 0, -20) && body.angularVelocity == Vector3.zero);
	}

	[Fact]
	public void RotatesWithTime() {
		var rotating = new GameObject("Rotating").AddComponent<Rotating>();
		Engine.Run(7);
		Assert.True(rotating.transform.up == Quaternion.Euler(Mathf.Sin(0.014f) * 360, 0, 0) * new Vector3(0, 1, 0));
	}

	[Fact]
	public void PortalInspectorListsFields() {
		var text = new System.IO.StringWriter();
		Console.SetOut(text);
		Editor.CreateEditor(portals[0]).OnInspectorGUI();
		Assert.Equal("MyTarget: B (Portal)", text.ToString().Trim());
	}

	[Fact]
	public void PortalSidesAndMappingToAScaledTarget() {
		Portal a = portals[0];
		a.MyTarget.transform.localScale = new Vector3(2, 2, 2);
		var t = new GameObject("T").transform;
		t.position = new Vector3(1, 0, -0.5f);
		Assert.True(!a.IsFacing(t.position) && a.DistanceFrom(t.position) == -0.5f);
		a.PortalTransform(t, t);
		Assert.True(a.MyTarget.IsFacing(t.position));
		// The offset (1, 0, -0.5) turned by A's mapping becomes (0.5, 0, 1), doubled by B's scale
		// to (1, 0, 2), plus B at (10, 0, 0) gives (11, 0, 2); forward +z turns to -x.
		Assert.True(t.position == new Vector3(11, 0, 2) && t.forward == new Vector3(-1, 0, 0) && t.localScale == new Vector3(2, 2, 2));
	}
}
