/*
 * Plays the object's AudioSource, adding one if needed, then fills each audio block with a sum of
 * sine waves, one per frequency, with each wave's phase kept in offsets between blocks.
 */
using UnityEngine;

public class AudioTest : MonoBehaviour {
	public float[] frequencies = new float[1];
	public float[] offsets = new float[1];

	// Use this for initialization
	public void Start () {
		
	}
	
	// Update is called once per frame
	public void Update () {
		// Resizing resets every stored phase to zero.
		if(frequencies.Length != offsets.Length) {
			offsets = new float[frequencies.Length];
		}
	}

	public void OnEnable() {
		AudioSource audioSrc = GetComponent<AudioSource>() ? GetComponent<AudioSource>() : gameObject.AddComponent<AudioSource>();
		audioSrc.Play();
	}
	
	public void OnAudioFilterRead(float[] data, int channels) {
		for (var i = 0; i < data.Length; i++) {
			// The block is cleared first so that each sine below is added into it.
			data[i] = 0;
		}
		//Build as many sines as there are frequencies.
		for (var j = 0; j < frequencies.Length; j++) {
			for (var i = 0; i < data.Length; i++) {
				// offsets[j] is then advanced by the frames in the block, so the next block continues
				// each wave.
				data[i] += Mathf.Sin(offsets[j] + 2 * Mathf.PI * frequencies[j] * (i / channels) / 44100);
			}
			//Save the offset so we uniformly fill the chosen frequency
			offsets[j] += 2 * Mathf.PI * frequencies[j] * data.Length / channels / 44100;
		}
	}
}
