/*
 * Launches the body along negative z, saves its velocities each Update, and on first contact
 * ignores that collider and restores them so it carries on through.
 */
using UnityEngine;

public class CollisionTest : MonoBehaviour 
{
	private Vector3 oldVelocity;
	private Vector3 oldAngularVelocity;
	
	public void Start () 
	{
		rigidbody.velocity = new Vector3(0,0,-20);
	}
	
	// Update is called once per frame
	public void Update () 
	{
		oldVelocity = rigidbody.velocity;
		oldAngularVelocity = rigidbody.angularVelocity;
	}
	
	public void OnCollisionEnter(Collision c)
	{
        Physics.IgnoreCollision(collider, c.collider);
		
		rigidbody.velocity = oldVelocity;
		rigidbody.angularVelocity = oldAngularVelocity;
	}
	
	public void OnCollisionStay(Collision c)
	{
	}
}
