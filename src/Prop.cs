/*
 * Physics prop that returns to its spawn pose when it hits a PropCatcher. It plays a type-based
 * sound when it hits a player close to the local player's creature.
 */
using UnityEngine;

public class Prop : WorldObject
{
	public enum WorldPropType
	{
		none,
		barrel,
		box,
		skull,
		stone,
		vase
	}
	
	public WorldPropType propType;

	
	private Vector3 originalPosition;
	private Vector3 originalRotation;

	void Awake()
	{
		// The world-space pose at load is reused for every reset.
		originalPosition = transform.position;
		originalRotation = transform.eulerAngles;
	}
	
	private void OnEnable()
	{
		gameObject.layer = 8;
	}

	private void OnCollisionEnter(Collision collision)
	{
		if (collision.transform.CompareTag("PropCatcher"))
		{
			var rigidbody = GetComponent<Rigidbody>();

			rigidbody.velocity = Vector3.zero;
			rigidbody.angularDrag = 0f;
			rigidbody.angularVelocity = Vector3.zero;
			rigidbody.drag = 0f;
			// Velocities are zeroed, and the prop reappears 3 units above its original spot with
			// its original rotation.
			transform.SetPositionAndRotation(originalPosition + new Vector3(0, 3, 0), Quaternion.Euler(originalRotation));
		} 
		else if (collision.transform.CompareTag("Player") && Vector3.Distance(collision.transform.position,  MainManager.Instance.navigationManager.Controller.transform.position) < Database.Audio.PropCollisionSoundMaxDistance)
		{
			Database.Audio.PlayPropSound(propType);
		}
	}
}
