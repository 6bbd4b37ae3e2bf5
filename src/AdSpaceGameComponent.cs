using UnityEngine;
using TalneVel;

/// <summary>
/// Makes its GameObject an AdSpaceGame: the ad goes on the named material of its mesh.
/// </summary>
public class AdSpaceGameComponent : AdSpaceComponent
{
	public bool clickable = false;
	public string shaderPropertyTextureName = StringTable.Get(-660585310);
	public Material advertisingMaterial = null;
	public AdSpaceGame.AdSpaceUvSet uvSet = AdSpaceGame.AdSpaceUvSet.AS_UV;

	protected void Awake()
	{
		adSpace = new AdSpaceGame(gameObject.name, gameObject, clickable, debugging, (uint)groupId, initialize, adSpaceFormat, allowAlphaTexture, restartOnCampaignLimitsReached, shaderPropertyTextureName, advertisingMaterial, uvSet, adSpaceEnvironment);
	}
}
