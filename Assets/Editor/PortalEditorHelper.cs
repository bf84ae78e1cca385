/*
 * Unity uses this editor whenever a Portal component is inspected.
 */
using UnityEngine;
using UnityEditor;

[CustomEditor(typeof(Portal))]
public partial class PortalEditorHelper : Editor
{

    public override void OnInspectorGUI()
    {
        // Without this call the override would leave the inspector empty.
        DrawDefaultInspector();
    }

    public void OnSceneGUI()
    {
    }
}
