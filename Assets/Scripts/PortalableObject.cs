/*
 * Carries a rigidbody through linked portals, keeping a clone on the far side while it overlaps a
 * portal trigger. The original drives all of it: trigger callbacks set currentPortal, Update
 * detects a crossing through InPortal or a raycast, and PortalObject maps velocity, pose and
 * portal from this copy onto a target. While the copies touch things, SyncCollisions reconciles
 * them and FixedUpdate blends gravity across the portal. The clone is destroyed once the original
 * leaves the trigger.
 */
using UnityEngine;
using System.Collections.Generic;

public class PortalableObject : MonoBehaviour {
	/// <summary>
	/// Colliders touched while in a portal: Enter and Stay add only when currentPortal is set, and
	/// Exit removes one entry.
	/// </summary>
	private readonly List<Collider> collisions = new List<Collider>();
	private Vector3 lastPos;
	private PortalableObject clone;
	private bool isClone;
	private Portal currentPortal;
	private PortalableObject owner;
	private bool hadGravity;
	private Vector3 oldPortalPos;
	private Quaternion oldPortalRot;
	
	/// <summary>
	/// On a clone this returns its owner; on an original, its clone or null.
	/// </summary>
	public PortalableObject Other
	{
		get
		{
			if(isClone)
				return owner;
			if(clone)
				return clone;
			
			return null;
		}
	}
	
	public void Awake()
	{
		currentPortal = null;
		
		// The clip plane is written through _planePos and _planeNorm, so a material without them
		// is swapped for the default.
		if(!renderer.material || !renderer.material.HasProperty("_planePos"))
			renderer.material = Resources.Load("DefaultPortalMaterial") as Material;
		
		if(!rigidbody)
		{
			gameObject.AddComponent("Rigidbody");
		}
		rigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        // Gravity is turned off while in a portal, so the original setting is kept here to restore
        // afterwards.
        hadGravity = rigidbody.useGravity;
	}
	
	public void Start()
	{
		lastPos = transform.position;
	}
	
	

	// Update is called once per frame
	public void Update () {
		if(isClone)
			return;		
		
		if(currentPortal) {
			InPortal(currentPortal);
			if(collisions.Count > 0 || clone && clone.collisions.Count > 0) {
				SyncCollisions();
			}
            rigidbody.useGravity = false;
			
			// If the portal moved or turned since last frame, the clone is placed again from this
			// copy.
			if(clone && (currentPortal.transform.position != oldPortalPos || !currentPortal.transform.rotation.Equals(oldPortalRot))) {
				PortalObject(currentPortal, clone);
			}
			
			oldPortalPos = currentPortal.transform.position;
			oldPortalRot = currentPortal.transform.rotation;
		}
		else {
			//Check if there is a portal between lastPos and transform.position
			if(hadGravity)
                rigidbody.useGravity = true;
            
            // With no current portal, a ray along this frame's motion catches a portal crossed
            // between lastPos and the new position.
            foreach(RaycastHit hit in Physics.RaycastAll(lastPos,transform.position-lastPos,Vector3.Distance(lastPos,transform.position))) {
				if(hit.collider.gameObject.GetComponent("Portal")) {
					Portal p = hit.collider.gameObject.GetComponent("Portal") as Portal;
					if(p.IsFacing(lastPos) && !p.IsFacing(transform.position)) {
						PortalObject(p, this);
					}
				}
			}
			
		}
		
		//Remove the clone once out of the portal
		if(clone && !currentPortal) {
			Destroy(clone.gameObject);
			clone = null;
		}
		
		lastPos = transform.position;
	}
	
	
	private void PortalObject(Portal p, PortalableObject o) 
	{
	   // o may be this itself, which teleports it, or the clone. Velocity is redirected and
	   // scaled, while angular velocity is only redirected.
	   o.rigidbody.velocity = p.PortalDir(rigidbody.velocity) * p.PortalScalar(1);
       p.PortalTransform(transform, o.transform);
       o.rigidbody.angularVelocity = p.PortalDir(rigidbody.angularVelocity);
	   o.currentPortal = p.MyTarget;
	}
		
	
	public void OnWillRenderObject()
	{		
		// The clip plane sits at the current portal, facing against its forward; zero vectors
		// clear it when outside.
		if(currentPortal) {
			if(renderer.material.HasProperty("_planePos")) {
				renderer.material.SetVector("_planePos", currentPortal.transform.position);
				renderer.material.SetVector("_planeNorm", -currentPortal.transform.forward);
			}
		}
		else {
			renderer.material.SetVector("_planePos", Vector3.zero);
			renderer.material.SetVector("_planeNorm", Vector3.zero);
		}
	}
	
	private void InPortal(Portal p) 
	{
		if(isClone)
			return;
		
		// Crossed from the facing side to the back this frame: teleport to the target and send the
		// clone back, so the two swap places.
		if(p.IsFacing(lastPos) && !p.IsFacing(transform.position)) {
			PortalObject(p, this);
			currentPortal = p.MyTarget;
			
			//If clone, move it
			if(clone) {
				PortalObject(currentPortal, clone);
				
				// Since the copies swapped places, the selection is swapped too, so it stays on
				// the object at the same spot.
				if(GameManager.selectedObject) {
					if(GameManager.selectedObject.Equals(this.gameObject))
						GameManager.selectedObject = clone.gameObject;
					
					else if(GameManager.selectedObject.Equals(clone.gameObject))
						GameManager.selectedObject = this.gameObject;
				}
			}
		}
		else {
			
			if(!clone) {
				// On the first frame inside, the clone is made with no gravity of its own, clipped
				// at the target portal and placed there.
				clone = Instantiate(this) as PortalableObject;
				clone.isClone = true;
				clone.owner = this;
                clone.rigidbody.useGravity = false;
				clone.renderer.material.SetVector("_planePos", currentPortal.MyTarget.transform.position);
				clone.renderer.material.SetVector("_planeNorm", -currentPortal.MyTarget.transform.forward);

				PortalObject(currentPortal, clone);
			}
				
							
		}
		
		if(clone) {
			clone.currentPortal = currentPortal.MyTarget;
		}
	}
	
	public void FixedUpdate()
	{
		if(currentPortal) 
		{

			if(!clone)
				return;
			
			//The closer to the portal, the more interpolated the gravity works
			float myLerp = Mathf.Clamp(0.5f + currentPortal.DistanceFrom(transform.position)/(collider.bounds.size.magnitude/2), 0, 1);
            float otherLerp = 1-myLerp;
			
			if(!isClone) {		
				if(collisions.Count > 0 || clone.collisions.Count > 0) {
					SyncCollisions();
				}
				
                // Blended gravity is applied to this copy and, mapped through the portal, to the
                // clone, which has useGravity off.
                Vector3 newGrav = (Physics.gravity * myLerp  + currentPortal.MyTarget.PortalDir(Physics.gravity) * otherLerp) * currentPortal.MyTarget.PortalScalar(1);
				rigidbody.AddForce(newGrav);
				clone.rigidbody.AddForce(currentPortal.PortalDir(newGrav) * currentPortal.PortalScalar(1));
            }
		}
	}
	
	public void SetVelocity(Vector3 newVel) {
		rigidbody.velocity = newVel;
		if(currentPortal)
			Other.rigidbody.velocity = currentPortal.PortalDir(newVel) * currentPortal.PortalScalar(1);
	}
	
	private void SyncCollisions() {
		if(!clone)
			return;
		
		// If both copies touch something, their motion and pose are averaged in this copy's frame
		// and mapped onto the clone; if only one touches, the other follows it.
		if(collisions.Count > 0) {
			if(clone.collisions.Count > 0) {
				Vector3 newVel =(rigidbody.velocity + currentPortal.MyTarget.PortalDir(clone.rigidbody.velocity) * currentPortal.MyTarget.PortalScalar(1)) / 2;
				rigidbody.velocity = newVel;
				clone.rigidbody.velocity = currentPortal.PortalDir(newVel) * currentPortal.PortalScalar(1);
				
				Vector3 newAVel =(rigidbody.angularVelocity + currentPortal.MyTarget.PortalDir(clone.rigidbody.angularVelocity) * currentPortal.MyTarget.PortalScalar(1)) / 2;
				rigidbody.angularVelocity = newAVel;
				clone.rigidbody.angularVelocity = currentPortal.PortalDir(newAVel) * currentPortal.PortalScalar(1);
				
				Vector3 newPos = transform.position * 0.5f + currentPortal.MyTarget.PortalVector(clone.transform.position) * 0.5f;
				transform.position = newPos;
				clone.transform.position = currentPortal.PortalVector(newPos);
				
				Vector3 newForward = currentPortal.MyTarget.PortalDir(clone.transform.forward);
				Vector3 newUp = currentPortal.MyTarget.PortalDir(clone.transform.up);
				Quaternion newRot = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(newForward, newUp), 0.5f);
				// The clone's rotation is set before this rotation changes, so both lerps read the
				// old values.
				clone.transform.rotation = Quaternion.Lerp(clone.transform.rotation, Quaternion.LookRotation(currentPortal.PortalDir(transform.forward),currentPortal.PortalDir(transform.up)), 0.5f);
				transform.rotation = newRot;
            }
			else
				PortalObject(currentPortal, clone);
		}
		else
			clone.PortalObject(currentPortal.MyTarget, this);
	}
	
	public void OnCollisionStay(Collision coll) {
		if(currentPortal && !collisions.Contains(coll.collider)) {
			collisions.Add(coll.collider);
		}
	}
	
	public void OnCollisionEnter(Collision coll) {
		if(currentPortal) {
			collisions.Add(coll.collider);
		}
	}
	
	public void OnCollisionExit(Collision coll) {
		collisions.Remove(coll.collider);
	}
	
	public void OnTriggerEnter(Collider other)
	{
		if(isClone)
			return;	
		
		if(other.gameObject.GetComponent("Portal")) {
			// Entering a new portal resets the stored pose, so Update does not treat that portal
			// as moved.
			if(currentPortal != (other.gameObject.GetComponent("Portal") as Portal)) {
				oldPortalPos = other.gameObject.GetComponent("Portal").transform.position;
				oldPortalRot = other.gameObject.GetComponent("Portal").transform.rotation;
			}
			currentPortal = other.gameObject.GetComponent("Portal") as Portal;
		}
	}
	
	public void OnTriggerStay(Collider other)
	{
		if(isClone)
			return;	
		
		if(other.gameObject.GetComponent("Portal")) {
			if(currentPortal != (other.gameObject.GetComponent("Portal") as Portal)) {
				oldPortalPos = other.gameObject.GetComponent("Portal").transform.position;
				oldPortalRot = other.gameObject.GetComponent("Portal").transform.rotation;
			}
			currentPortal = other.gameObject.GetComponent("Portal") as Portal;
		}
	}
	
	public void OnTriggerExit(Collider other)
	{
		if(isClone)
			return;	
		if(other.gameObject.GetComponent("Portal")) {
			if((other.gameObject.GetComponent("Portal") as Portal) == currentPortal) {
				currentPortal = null;
			}
		}
	}
}
