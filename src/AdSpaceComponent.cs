/*
 * Keeps ad space settings in serialized fields and forwards them, together with Unity life-cycle
 * callbacks, to the TalneVel.AdSpace held in adSpace. Each property setter stores the value first
 * and pushes it to the space only when adSpace is non-null, so values set earlier stay only in the
 * fields. Every callback does nothing while adSpace is null. The class is abstract, and nothing in
 * it assigns adSpace.
 */
using UnityEngine;

/// <summary>
/// Base component that wires an ad space to the Unity life cycle.
/// </summary>
public abstract class AdSpaceComponent : MonoBehaviour
{
	[SerializeField]
	protected bool debugging = true;

	[SerializeField]
	protected int groupId = 0;

	[SerializeField]
	protected bool initialize = true;

	[SerializeField]
	[HideInInspector]
	protected TalneVel.AdFormat adSpaceFormat = TalneVel.AdFormat.FORMAT_UNKNOWN;

	[SerializeField]
	protected TalneVel.AdEnvironment adSpaceEnvironment = TalneVel.AdEnvironment.UNSPECIFIED;

	[SerializeField]
	protected bool allowAlphaTexture = false;

	[SerializeField]
	protected bool restartOnCampaignLimitsReached = false;

	protected TalneVel.AdSpace adSpace = null;

	public bool Debugging
	{
		get { return this.debugging; }
		set
		{
			this.debugging = value;
			if (this.adSpace != null)
			{
				this.adSpace.Debugging = this.debugging;
			}
		}
	}

	public int GroupId
	{
		get { return this.groupId; }
		set
		{
			// The ushort cast wraps the value into 0 to 65535, so 70000 is stored as 4464 and -1
			// as 65535; the space then receives it as uint.
			this.groupId = (ushort)value;
			if (this.adSpace != null)
			{
				this.adSpace.GroupId = (uint)this.groupId;
			}
		}
	}

	public bool Initialize
	{
		get { return this.initialize; }
		set
		{
			this.initialize = value;
			if (this.adSpace != null)
			{
				this.adSpace.AutoInit = this.initialize;
			}
		}
	}

	public TalneVel.AdFormat AdSpaceFormat
	{
		get { return this.adSpaceFormat; }
		set
		{
			this.adSpaceFormat = value;
			if (this.adSpace != null)
			{
				this.adSpace.Format = value;
			}
		}
	}

	public TalneVel.AdEnvironment AdSpaceEnvironment
	{
		get { return this.adSpaceEnvironment; }
		set
		{
			this.adSpaceEnvironment = value;
			if (this.adSpace != null)
			{
				this.adSpace.Environment = this.adSpaceEnvironment;
			}
		}
	}

	public bool AllowAlphaTexture
	{
		get { return this.allowAlphaTexture; }
		set
		{
			this.allowAlphaTexture = value;
			if (this.adSpace != null)
			{
				this.adSpace.AllowAlphaTexture = this.allowAlphaTexture;
			}
		}
	}

	public bool RestartOnCampaignLimitsReached
	{
		get { return this.restartOnCampaignLimitsReached; }
		set
		{
			this.restartOnCampaignLimitsReached = value;
			if (this.adSpace != null)
			{
				this.adSpace.RestartOnCampaignLimitsReached = this.restartOnCampaignLimitsReached;
			}
		}
	}

	public TalneVel.AdSpace GetAdSpace
	{
		get { return this.adSpace; }
	}

	/// <summary>
	/// Steps the space's state machine once a frame.
	/// </summary>
	protected void Update()
	{
		if (this.adSpace != null)
		{
			// Time.time gives the seconds since play started, and the space receives it on every
			// frame.
			this.adSpace.UpdateStateMachine(Time.time);
		}
	}

	protected void OnRenderObject()
	{
		if (this.adSpace != null)
		{
			// Unity calls OnRenderObject after a camera renders, once per rendering camera, so
			// resources are released after drawing.
			this.adSpace.ReleaseResources();
		}
	}

	protected void OnDestroy()
	{
		if (this.adSpace != null)
		{
			this.adSpace.OnDestroy();
		}
	}

	protected void OnBecameVisible()
	{
		if (this.adSpace != null)
		{
			this.adSpace.MarkVisible();
		}
	}

	protected void OnBecameInvisible()
	{
		if (this.adSpace != null)
		{
			this.adSpace.MarkHidden();
		}
	}

	protected void OnEnable()
	{
		if (this.adSpace != null)
		{
			this.adSpace.MarkVisibleIfTexture();
		}
	}

	protected void OnDisable()
	{
		if (this.adSpace != null)
		{
			this.adSpace.ClearVisible();
		}
	}

	/// <summary>
	/// Unity may call OnGUI several times per frame, once per GUI event, so OnPhaseLoaded can run
	/// more than once a frame.
	/// </summary>
	protected void OnGUI()
	{
		if (this.adSpace != null)
		{
			this.adSpace.OnPhaseLoaded();
		}
	}
}
