using UnityEngine;
using TalneVel;

/// <summary>
/// Makes its GameObject an AdSpaceGUI: the ad is drawn on screen where its transform places it.
/// </summary>
public class AdSpaceGUIComponent : AdSpaceComponent
{
	public bool clickable = false;
	public bool checkClicking = true;
	public Texture2D texture = null;
	public Vector2 pixelInset = Vector2.zero;

	protected void Awake()
	{
		adSpace = new AdSpaceGUI(gameObject.name, gameObject, clickable, debugging, (uint)groupId, initialize, adSpaceFormat, allowAlphaTexture, restartOnCampaignLimitsReached, checkClicking, adSpaceEnvironment, texture, pixelInset);
	}
}
