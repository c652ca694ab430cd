/*
 * Portal that opens a game-mode popup. With increaseParticleSpeed set, hovering doubles its
 * particle systems' speed and hover exit restores them. Interacting at either range closes all
 * popups and opens dungeon select or multiplayer, depending on portalTarget.
 */
using System.Collections.Generic;
using UnityEngine;

public class Portal : InteractableObject
{
	public string portalTarget;

	public bool increaseParticleSpeed;
	public List<ParticleSystem> items;

	public Light PointLightPortal;
	public List<GameObject> visuals;

	private float[] originalSpeeds;
	private bool isModified = false;

	public override void OnHoverEnter(bool isInRange)
	{
		base.OnHoverEnter(isInRange);
		if (!increaseParticleSpeed)
		{
			return;
		}

		isModified = true;

		// Each system's speed is saved before doubling, so 1.5 becomes 3 and goes back to 1.5 on
		// exit.
		originalSpeeds = new float[items.Count];

		for (int i = 0; i < items.Count; i++)
		{
			// main is a struct handle, but setting its properties changes the particle system
			// itself.
			var desc = items[i].main;
			originalSpeeds[i] = desc.simulationSpeed;
			desc.simulationSpeed = originalSpeeds[i] * 2;
		}
	}

	protected override HoveringController.CursorIconType GetCursorType()
	{
		return HoveringController.CursorIconType.Speak;
	}

	public override void OnHoverExit(bool isInRange)
	{
		base.OnHoverExit(isInRange);
		if (!increaseParticleSpeed)
		{
			return;
		}

		// Exit does nothing unless an enter has changed the speeds.
		if (!isModified)
		{
			return;
		}

		for (int i = 0; i < items.Count; i++)
		{
			var desc = items[i].main;
			desc.simulationSpeed = originalSpeeds[i];
		}
	}

	public override void OnInteract(WorldCreatureController controller)
	{
		base.OnInteract(controller);
			// Any other target value opens nothing.
			switch(portalTarget)
			{
				case "dungeon":
					GameManager.PopupCloseAll();
					GameManager.PopupOpen<ControllerDungeonSelect>();
					break;
				case "multiplayer":
					GameManager.PopupCloseAll();
					GameManager.PopupOpen<ControllerMultiplayer>();
					break;
			}
	}

	public override void OnInteractLongRange(WorldCreatureController controller)
	{
		base.OnInteractLongRange(controller);
		
		switch(portalTarget)
		{
			case "dungeon":
				GameManager.PopupCloseAll();
				GameManager.PopupOpen<ControllerDungeonSelect>();
				break;
			case "multiplayer":
				GameManager.PopupCloseAll();
				GameManager.PopupOpen<ControllerMultiplayer>();
				break;
		}
	}
}
