/*
 * Sets up a creature's visual body. Init swaps up to four attribute meshes to match the metadata
 * and caches the child Animator, which the trigger and bool helpers then drive by parameter name.
 * Init must run before any animation call.
 */
using UnityEngine;

public class BodyBehaviour : MonoBehaviour
{
	public enum AnimationType
	{
		Idle,
		Move,
		Attack,
		Hurt,
		Ability,
		InstantDie,
	}

	public SkinnedMeshRenderer[] attributes = new SkinnedMeshRenderer[4];
	public BodyReferences bodyReferences;
	public bool isFlying;
	private Animator _animator;
	public SkinnedMeshRenderer mainMesh;

	public Animator Animator
	{
		get => _animator;
		set => _animator = value;
	}

	/// <summary>
	/// The attribute loop only runs with at least four renderer slots. Slots whose metadata is
	/// missing or masked out keep their current mesh.
	/// </summary>
	public void Init(CreatureMetadata data, Body body, bool[] attributesMask = null)
	{
		if (attributes.Length >= 4)
		{
			for (int i = 0; i < 4; i++)
			{
				if (data == null || data.attributes == null || data.attributes.Length <= i || data.attributes[i] == null)
				{
					continue;
				}
				
				CreatureMetadata.Attribute attribute = data.attributes[i];

				if (attribute != null)
				{
					// This is the stat's index in availableStats, or 0 when it is not found. For
					// example, a stat at index 2 requests GetAttributeMesh(i, 2, rarity).
					int statId = 0;

					for (int j = 0; j < Database.Characters.availableStats.Count; j++)
					{
						if (Database.Characters.availableStats[j] == data.attributes[i].stat)
						{
							statId = j;
							break;
						}
					}

					if (attributesMask == null || attributesMask[i])
					{
						attributes[i].sharedMesh = body.GetAttributeMesh(i, statId, attribute.rarity);
					}
				}
			}
		}

		Animator = GetComponentInChildren<Animator>(true);
	}

	/// <summary>
	/// The enum name is the trigger name, so Attack fires "Attack".
	/// </summary>
	public void TriggerAnimation(AnimationType type)
	{
		Animator.SetTrigger(type.ToString());
	}

	public void  TriggerAnimation(string unformattedAnimation)
	{
		// Only "attack" and "ability" are mapped; any other string is ignored.
		switch (unformattedAnimation)
		{
			case "attack":
				TriggerAnimation(AnimationType.Attack);
				break;
			case "ability":
				TriggerAnimation(AnimationType.Ability);
				break;
		}
	}

	public void SetAnimationState(string name, bool state)
	{
		Animator.SetBool(name, state);
	}

	public void InstantDie()
	{
		SetAnimationState("IsAlive", false);
		Animator.SetTrigger("InstantDie");
	}
}
