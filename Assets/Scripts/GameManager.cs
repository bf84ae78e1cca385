/*
 * Keeps a single static reference to the currently selected object.
 */
using UnityEngine;

public class GameManager : MonoBehaviour {
	public static GameObject selectedObject;
}
