using UnityEngine;

public class Rotating : MonoBehaviour 
{
	// Use this for initialization
	public void Start () 
	{}
	
	// Update is called once per frame
	public void Update () 
	{
		float time = Time.time*0.1f;	
		transform.rotation = Quaternion.Euler(Mathf.Sin(time)*360, 0, 0);
	}
}
