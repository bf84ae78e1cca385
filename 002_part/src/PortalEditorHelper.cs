using UnityEngine;
using UnityEditor;


[CustomEditor(typeof(Portal))]
public class PortalEditorHelper: Editor {

	Portal self {
		get { return (target as Portal); }
	}

	public override void OnInspectorGUI() {
		DrawDefaultInspector();
	}

	void OnSceneGUI () {

	}
}
