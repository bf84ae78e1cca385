/*
 * Exposes the editor's inspected object typed as a Portal.
 */
using UnityEngine;
using UnityEditor;


public partial class PortalEditorHelper: Editor {

	Portal self {
		// Null when the target isn't a Portal.
		get { return (target as Portal); }
	}
}
