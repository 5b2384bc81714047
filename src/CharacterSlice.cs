/*
 * Builds one part of a character (legs, body or head) as a set of physics bodies, and keeps it
 * posed, jointed to its neighbouring parts and drawn with the right material. AttemptCreation is
 * polled each frame. It starts the async model load, waits in CheckModelAndAttachmentsAreLoaded
 * for the model and any "Attachment_" prefabs, and then builds the object once.
 * FlattenGameObjectHierarchy moves every body transform directly under the slice root and records
 * the parent links as data. After that, AttemptCreation eases kinematic bodies toward the
 * requested pose, and Update plus UpdateBodyProperties decide when the slice is jointed to the
 * slice below it. Material variants (grey, flyback, fadeout) are cached in static dictionaries
 * that all slices share.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class CharacterSlice
{
	/// <summary>
	/// Holds a renderer's original materials next to the array that is actually assigned to it. A
	/// material named "No Name" is replaced by the global character material.
	/// </summary>
	public class CharacterMeshRenderer
	{
		public MeshRenderer renderer;

		public Material[] defaultMaterials;

		public Material[] activeMaterials;

		public CharacterMeshRenderer(MeshRenderer r)
		{
			this.renderer = r;
			this.defaultMaterials = new Material[r.sharedMaterials.Length];
			this.activeMaterials = new Material[r.sharedMaterials.Length];
			for (int i = 0; i < r.sharedMaterials.Length; i++)
			{
				Material material = r.sharedMaterials[i];
				if (material.name == "No Name")
				{
					material = GlobalReferences.Instance.characterMaterial;
				}
				// Both arrays start out the same. UpdateMaterial always derives activeMaterials
				// from defaultMaterials, so variants never stack onto an earlier variant.
				this.defaultMaterials[i] = (this.activeMaterials[i] = material);
			}
		}
	}

	public enum Type
	{
		Legs,
		Body,
		Head
	}

	/// <summary>
	/// CheckIsLoaded is polled. The first call starts a load from the character's own folder. If
	/// that finishes without a GameObject, the shared folder is tried once. It returns true once
	/// the current request is done, even when neither folder had the asset, so "loaded" means
	/// finished, not found.
	/// </summary>
	public class AttatchementToLoad
	{
		public string name;

		public bool hasCheckedSharedFolder;

		public ResourceRequest resourceRequest;

		public bool CheckIsLoaded(string characterName)
		{
			if (this.resourceRequest == null)
			{
				this.resourceRequest = Resources.LoadAsync("Characters/" + characterName + "/" + this.name);
			}
			if (this.resourceRequest != null && this.resourceRequest.isDone && this.resourceRequest.asset as GameObject == null && !this.hasCheckedSharedFolder)
			{
				this.hasCheckedSharedFolder = true;
				this.resourceRequest = Resources.LoadAsync("SharedCharacterAttachments/" + this.name);
			}
			return this.resourceRequest != null && this.resourceRequest.isDone;
		}
	}

	/// <summary>
	/// Equals the number of Type values (Legs 0, Body 1, Head 2).
	/// </summary>
	public const int NumSliceTypes = 3;

	public int expectedToBeAliveOnFrame;

	public bool beFemale;

	public CharacterSliceProperties properties;

	public List<CharacterRigidbody> bodies = new List<CharacterRigidbody>();

	public List<CharacterMeshRenderer> renderers = new List<CharacterMeshRenderer>();

	public List<FrameAnimatedMesh> frameAnimatedMeshes = new List<FrameAnimatedMesh>();

	public GameObject gameObject;

	/// <summary>
	/// The body in this slice that gets jointed to connectChildrenWithBody of the slice one type
	/// lower, for example the head to the body.
	/// </summary>
	public CharacterRigidbody connectFromBody;

	public CharacterRigidbody connectChildrenWithBody;

	public MaterialPropertyBlock backingBarColorBlock;

	public Color currentBackingBarColor;

	public bool isBystander;

	private ResourceRequest objectLoadOp;

	/// <summary>
	/// Each of these three caches is keyed by its input material. Variants are chained in
	/// GetAlternateMaterialToUse, so a grey material can itself get a flyback or fadeout entry.
	/// </summary>
	private static Dictionary<Material, Material> greyMaterials = new Dictionary<Material, Material>();

	private static Dictionary<Material, Material> flybackMaterials = new Dictionary<Material, Material>();

	private static Dictionary<Material, Material> fadeoutMaterials = new Dictionary<Material, Material>();

	public float zoomedInAmount;

	public BiPed forcedBiPedConnection;

	/// <summary>
	/// Stays null until the model prefab has loaded and been scanned. Once it is non-null, the scan
	/// is not repeated.
	/// </summary>
	private List<CharacterSlice.AttatchementToLoad> attachmentsToLoad;

	public static bool IsTransformPartOfSlice(Transform transform, CharacterSlice slice)
	{
		// Returns false if any argument, or the slice's object, is null.
		return transform != null && slice != null && slice.gameObject != null && transform.IsChildOf(slice.gameObject.transform);
	}

	public abstract void NewBodyAdded(CharacterRigidbody body);

	public int characterIndex
	{
		get
		{
			if (this.properties != null)
			{
				return this.properties.characterProperties.characterIndex;
			}
			// Gives -1 when the slice has no properties.
			return -1;
		}
	}

	public Vector3 currentBasePosition { get; private set; }

	public Quaternion currentBaseRotation { get; private set; }

	public CharacterSlice.Type type
	{
		get
		{
			return (CharacterSlice.Type)this.properties.TypeIndex;
		}
	}

	/// <summary>
	/// Returns null if the character index is unknown or has no properties for that slice type.
	/// </summary>
	public static CharacterSlice CreateSlice(CharacterSlice.Type type, int characterIndex, bool female)
	{
		CharacterProperties characterProperties = CharacterProperties.GetCharacterProperties(characterIndex);
		if (characterProperties != null)
		{
			return CharacterSlice.CreateSlice(characterProperties.GetPropertiesForSliceType(type), female);
		}
		return null;
	}

	public static CharacterSlice CreateSlice(CharacterSliceProperties properties, bool female)
	{
		if (properties != null)
		{
			CharacterSlice characterSlice = properties.ConstructSlice();
			characterSlice.properties = properties;
			characterSlice.beFemale = female;
			return characterSlice;
		}
		return null;
	}

	/// <summary>
	/// A forced connection wins. A legs slice is itself the BiPed, and any other slice asks the
	/// turntable for the matching legs slice (type 0).
	/// </summary>
	public BiPed biPed
	{
		get
		{
			if (this.forcedBiPedConnection != null)
			{
				return this.forcedBiPedConnection;
			}
			if (this.type == CharacterSlice.Type.Legs)
			{
				return this as BiPed;
			}
			return CharacterTurnTable.Instance.GetMatchingSlice(this, 0) as BiPed;
		}
	}

	public CharacterRigidbody baseBody
	{
		get
		{
			return (this.bodies == null || this.bodies.Count <= 0) ? null : this.bodies[0];
		}
	}

	/// <summary>
	/// Shifts the stored base and every body by the same offset, so the offsets from rest pose used
	/// in AttemptCreation stay the same.
	/// </summary>
	public void Move(Vector3 offset)
	{
		this.currentBasePosition += offset;
		for (int i = 0; i < this.bodies.Count; i++)
		{
			this.bodies[i].Move(offset);
		}
	}

	/// <summary>
	/// Puts every body back at its rest pose, transformed by baseRot and basePos, and zeroes its
	/// velocities.
	/// </summary>
	public void Rebase(Vector3 basePos, Quaternion baseRot)
	{
		this.currentBaseRotation = Quaternion.identity;
		this.currentBasePosition = basePos;
		for (int i = 0; i < this.bodies.Count; i++)
		{
			CharacterRigidbody characterRigidbody = this.bodies[i];
			characterRigidbody.transform.rotation = baseRot * characterRigidbody.initialRotation;
			characterRigidbody.transform.position = baseRot * characterRigidbody.initialPosition + basePos;
			characterRigidbody.body.velocity = Vector3.zero;
			characterRigidbody.body.angularVelocity = Vector3.zero;
		}
	}

	public bool AttemptCreation(Vector3 desiredPosition, Quaternion desiredRotation)
	{
		return this.AttemptCreation(desiredPosition, desiredRotation, Vector3.one);
	}

	/// <summary>
	/// After the model finishes loading, walks its whole hierarchy once and collects the distinct
	/// names after "Attachment_". If the loaded asset is not a GameObject, the list stays null and
	/// this keeps returning false.
	/// </summary>
	public bool CheckModelAndAttachmentsAreLoaded()
	{
		if (this.attachmentsToLoad == null && this.objectLoadOp != null && this.objectLoadOp.isDone)
		{
			GameObject modelPrefab = this.objectLoadOp.asset as GameObject;
			if (modelPrefab != null)
			{
				this.attachmentsToLoad = new List<CharacterSlice.AttatchementToLoad>();
				using (For.AllChildrenTransformsRecursiveContainer.Enumerator enumerator = For.AllChildrenTransformsRecursive(modelPrefab.transform).GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						Transform transform = enumerator.Current;
						if (transform.name.StartsWith("Attachment_"))
						{
							string attachmentName = transform.name.Substring("Attachment_".Length);
							bool isAlreadyListed = false;
							for (int i = 0; i < this.attachmentsToLoad.Count; i++)
							{
								if (this.attachmentsToLoad[i].name == attachmentName)
								{
									isAlreadyListed = true;
									break;
								}
							}
							if (!isAlreadyListed)
							{
								this.attachmentsToLoad.Add(new CharacterSlice.AttatchementToLoad
								{
									name = attachmentName
								});
							}
						}
					}
				}
			}
		}
		bool allLoaded = true;
		if (this.attachmentsToLoad != null)
		{
			// Does not stop at the first unfinished entry, so every CheckIsLoaded call runs and
			// all the loads move forward together.
			for (int j = 0; j < this.attachmentsToLoad.Count; j++)
			{
				if (!this.attachmentsToLoad[j].CheckIsLoaded(this.properties.characterProperties.name))
				{
					allLoaded = false;
				}
			}
		}
		else
		{
			allLoaded = false;
		}
		return allLoaded;
	}

	/// <summary>
	/// Meant to be called every frame. It returns true only on the call that builds the object. If
	/// the model path is empty, no load starts and the object is never built.
	/// </summary>
	public bool AttemptCreation(Vector3 desiredPosition, Quaternion desiredRotation, Vector3 scale)
	{
		bool alreadyExisted = true;
		if (this.gameObject == null)
		{
			alreadyExisted = false;
			if (this.objectLoadOp == null)
			{
				string pathToModelFile = this.properties.GetPathToModelFile(this.beFemale);
				if (!string.IsNullOrEmpty(pathToModelFile))
				{
					this.objectLoadOp = Resources.LoadAsync(pathToModelFile);
				}
			}
			if (this.CheckModelAndAttachmentsAreLoaded())
			{
				GameObject modelPrefab = this.objectLoadOp.asset as GameObject;
				this.gameObject = new GameObject(this.properties.characterProperties.name + "_" + this.properties.TypeName);
				GameObject model = UnityEngine.Object.Instantiate(modelPrefab);
				model.name = this.properties.BaseBodyName;
				Utils.SetLocalXPosition(model.transform, 0f);
				// Scales position per component but swaps y and z in localScale: scale (1,2,3)
				// gives localScale (1,3,2).
				model.transform.localPosition = Vector3.Scale(model.transform.localPosition, scale);
				model.transform.localScale = new Vector3(scale.x, scale.z, scale.y);
				this.FlattenGameObjectHierarchy(model.transform, null);
				// Extra joints are created only after flattening, because FindBody needs the full
				// body list. Both anchors come from the joint transform's world position, linear
				// motion is locked, and the angular limits come from the joint properties.
				for (int i = 0; i < this.bodies.Count; i++)
				{
					CharacterRigidbody characterRigidbody = this.bodies[i];
					for (int j = 0; j < characterRigidbody.extraJoints.Count; j++)
					{
						CharacterRigidbody.ExtraJoint extraJoint = characterRigidbody.extraJoints[j];
						CharacterRigidbody connectedBody = this.FindBody(extraJoint.properties.name);
						if (connectedBody != null)
						{
							ConfigurableJoint configurableJoint = characterRigidbody.transform.gameObject.AddComponent<ConfigurableJoint>();
							extraJoint.joint = configurableJoint;
							configurableJoint.anchor = characterRigidbody.transform.InverseTransformPoint(extraJoint.jointTransform.position);
							configurableJoint.connectedAnchor = connectedBody.transform.InverseTransformPoint(extraJoint.jointTransform.position);
							configurableJoint.connectedBody = connectedBody.body;
							configurableJoint.autoConfigureConnectedAnchor = false;
							configurableJoint.configuredInWorldSpace = false;
							configurableJoint.axis = characterRigidbody.transform.InverseTransformDirection(extraJoint.jointTransform.TransformDirection(Vector3.right));
							configurableJoint.secondaryAxis = characterRigidbody.transform.InverseTransformDirection(extraJoint.jointTransform.TransformDirection(Vector3.up));
							configurableJoint.xMotion = ConfigurableJointMotion.Locked;
							configurableJoint.yMotion = ConfigurableJointMotion.Locked;
							configurableJoint.zMotion = ConfigurableJointMotion.Locked;
							CharacterRigidbody.ApplyJointProperties(configurableJoint, extraJoint.properties.jointProps);
						}
					}
				}
				// The model was built with the root at the origin, so initialPosition and
				// initialRotation act as a rest pose relative to the base.
				for (int k = 0; k < this.bodies.Count; k++)
				{
					CharacterRigidbody characterRigidbody = this.bodies[k];
					characterRigidbody.transform.position = desiredPosition + desiredRotation * characterRigidbody.initialPosition;
					characterRigidbody.transform.rotation = desiredRotation * characterRigidbody.initialRotation;
				}
				this.currentBasePosition = desiredPosition;
				this.currentBaseRotation = desiredRotation;
				this.UpdateMaterial();
				// Includes this slice's own type, where GetMatchingSlice returns this. Then only
				// the per-body ShouldIgnoreCollision pairs within the slice apply.
				for (int l = 0; l < CharacterSlice.NumSliceTypes; l++)
				{
					CharacterSlice matchingSlice = this.GetMatchingSlice(l);
					if (matchingSlice != null)
					{
						CharacterRigidbody.ConnectionPair connectionToOtherSlice = this.GetConnectionToOtherSlice(matchingSlice);
						if (connectionToOtherSlice.isValid)
						{
							CharacterRigidbody.IgnoreCollision(connectionToOtherSlice.bodyToAddJointTo, connectionToOtherSlice.parentToConnectTo);
						}
						for (int m = 0; m < matchingSlice.bodies.Count; m++)
						{
							for (int n = 0; n < this.bodies.Count; n++)
							{
								CharacterRigidbody thisBody = this.bodies[n];
								CharacterRigidbody otherBody = matchingSlice.bodies[m];
								if (CharacterRigidbody.ShouldIgnoreCollision(thisBody, otherBody))
								{
									CharacterRigidbody.IgnoreCollision(thisBody, otherBody);
								}
							}
						}
					}
				}
				this.SliceCreated();
			}
		}
		Vector3 positionOffset = desiredPosition - this.currentBasePosition;
		Quaternion rotationOffset = Utils.RotationBetween(this.currentBaseRotation, desiredRotation);
		float magnitude = positionOffset.magnitude;
		// Pose easing runs only until the BiPed starts stepping.
		if (this.gameObject != null && (this.biPed == null || !this.biPed.HasStartedStepping))
		{
			// Keeps the decay independent of frame rate: at 60 fps the kept fraction is 0.8 per
			// frame, and at 30 fps it is 0.64, which is the same decay per second.
			float keptFraction = Mathf.Pow(0.8f, Time.deltaTime * 60f);
			for (int i = 0; i < this.bodies.Count; i++)
			{
				CharacterRigidbody characterRigidbody = this.bodies[i];
				if (characterRigidbody.isKinematic)
				{
					// How far the body sits from its rest pose; it decays by keptFraction and is carried
					// over onto the new base.
					Vector3 offsetFromRest = characterRigidbody.body.position - (this.currentBasePosition + this.currentBaseRotation * characterRigidbody.initialPosition);
					Vector3 newPosition = desiredPosition + desiredRotation * characterRigidbody.initialPosition + offsetFromRest * keptFraction;
					Quaternion rotationFromRest = Utils.RotationBetween(this.currentBaseRotation * characterRigidbody.initialRotation, characterRigidbody.body.rotation);
					// Shrinks the rotation away from rest by keptFraction, just as the position
					// offset is shrunk.
					Quaternion newRotation = desiredRotation * characterRigidbody.initialRotation * Quaternion.Slerp(Quaternion.identity, rotationFromRest, keptFraction);
					characterRigidbody.transform.position = newPosition;
					characterRigidbody.transform.rotation = newRotation;
					characterRigidbody.body.MovePosition(newPosition);
					characterRigidbody.body.MoveRotation(newRotation);
					if (characterRigidbody.IsFoot)
					{
						// Keeps the foot's own copy of its base pose in step with the kinematic
						// move.
						characterRigidbody.foot.__currentBasePosition = newPosition;
						characterRigidbody.foot.__currentRotation = newRotation;
					}
				}
				else if (magnitude > 0f)
				{
					// Non-kinematic bodies are pulled by part of the base move. A move of 0.5 or
					// more gives d = 1 (the full offset), a move of 0.25 gives about 0.71, and a
					// tiny move gives close to 0.5.
					float t = Mathf.InverseLerp(0.5f, 0f, magnitude);
					float d = Mathf.Pow(0.5f, t);
					characterRigidbody.body.MovePosition(characterRigidbody.body.position + positionOffset * d);
				}
			}
		}
		// The base is updated on every call, including calls made before the object exists.
		this.currentBasePosition = desiredPosition;
		this.currentBaseRotation = desiredRotation;
		return this.gameObject != null && !alreadyExisted;
	}

	protected virtual void SliceCreated()
	{
	}

	public CharacterRigidbody FindBody(string name)
	{
		for (int i = 0; i < this.bodies.Count; i++)
		{
			if (this.bodies[i].name == name)
			{
				return this.bodies[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Recurses through the model. Each transform that has body properties becomes a
	/// CharacterRigidbody and is moved under the slice root, so the hierarchy becomes flat and
	/// parent links exist only as parentConnection. Transforms without body properties pass the
	/// nearest ancestor body on to their children.
	/// </summary>
	public void FlattenGameObjectHierarchy(Transform currentTransform, CharacterRigidbody parentBody)
	{
		currentTransform.gameObject.layer = ((!this.isBystander) ? Layers.Player.Index : Layers.PlayerBystander.Index);
		Character.BodyProperties propertiesForBody = this.properties.GetPropertiesForBody(currentTransform.name, this.beFemale);
		MeshRenderer meshRenderer = currentTransform.GetComponent<MeshRenderer>();
		FrameAnimatedMesh frameAnimatedMesh = currentTransform.GetComponent<FrameAnimatedMesh>();
		if (meshRenderer)
		{
			this.renderers.Add(new CharacterSlice.CharacterMeshRenderer(meshRenderer));
			if (meshRenderer.sharedMaterials.Length > 1)
			{
				Debug.Log(this.properties.characterProperties.name + "." + Utils.GetPath(currentTransform) + " is mesh with multiple materials");
			}
		}
		if (frameAnimatedMesh)
		{
			this.frameAnimatedMeshes.Add(frameAnimatedMesh);
		}
		if (propertiesForBody != null)
		{
			string name = currentTransform.name;
			CharacterRigidbody characterRigidbody = Utils.GetOrCreateComponent<CharacterRigidbody>(currentTransform);
			characterRigidbody.properties = propertiesForBody;
			characterRigidbody.sharedMesh = Utils.GetMesh(currentTransform);
			characterRigidbody.IsPelvis = (name == "Pelvis");
			characterRigidbody.IsFoot = name.StartsWith("Foot");
			characterRigidbody.IsHead = name.StartsWith("Head");
			characterRigidbody.IsBelly = name.StartsWith("Belly");
			characterRigidbody.localJointTransform = currentTransform;
			// Only arms that are almost unrotated get tilted around z. ArmL gets -5 degrees, or -7
			// for female, and ArmR gets +5 or +7. Any other "Arm" name gets 0.
			if (name.StartsWith("Arm") && Quaternion.Angle(Quaternion.identity, characterRigidbody.transform.localRotation) < 1f)
			{
				float armAngle = 0f;
				if (name == "ArmL")
				{
					armAngle = -1f;
				}
				else if (name == "ArmR")
				{
					armAngle = 1f;
				}
				if (this.beFemale)
				{
					armAngle *= 7f;
				}
				else
				{
					armAngle *= 5f;
				}
				characterRigidbody.transform.rotation = Quaternion.Euler(0f, 0f, armAngle) * characterRigidbody.transform.rotation;
			}
			if (parentBody != null)
			{
				characterRigidbody.parentConnection = parentBody;
				// The anchor is taken in the parent's local space before reparenting changes the
				// hierarchy.
				characterRigidbody.parentAnchorLocalPosition = parentBody.transform.InverseTransformPoint(currentTransform.position);
			}
			// The world pose is kept, so initialPosition and initialRotation record the pose the
			// model was built in.
			currentTransform.SetParent(this.gameObject.transform, true);
			characterRigidbody.initialPosition = currentTransform.position;
			characterRigidbody.initialRotation = currentTransform.rotation;
			characterRigidbody.CreateCollision();
			characterRigidbody.body = currentTransform.gameObject.AddComponent<Rigidbody>();
			characterRigidbody.body.interpolation = RigidbodyInterpolation.Interpolate;
			characterRigidbody.body.maxDepenetrationVelocity = 1f;
			characterRigidbody.parentSlice = this;
			characterRigidbody.CreateJoint();
			characterRigidbody.ApplyBodyProperties();
			characterRigidbody.jointSocketTransform = Utils.FindDirectChildWithNameStartingWith(currentTransform, "JointSocket");
			this.bodies.Add(characterRigidbody);
			// Descendants link to this body from now on.
			parentBody = characterRigidbody;
			this.NewBodyAdded(characterRigidbody);
		}
		else if (currentTransform.name.StartsWith("Joint_"))
		{
			if (parentBody != null)
			{
				string forName = currentTransform.name.Substring("Joint_".Length);
				Character.BodyProperties.ExtraJointProperties extraJointProperties = parentBody.properties.GetExtraJointProperties(forName);
				if (extraJointProperties != null)
				{
					parentBody.extraJoints.Add(new CharacterRigidbody.ExtraJoint
					{
						properties = extraJointProperties,
						jointTransform = currentTransform
					});
				}
			}
		}
		else if (currentTransform.name.StartsWith("Attachment_") && parentBody != null)
		{
			string attachmentName = currentTransform.name.Substring("Attachment_".Length);
			// The list is filled before flattening and holds no duplicate names, so this
			// instantiates at most once. If neither folder had the asset, the prefab is null and
			// is skipped.
			for (int i = 0; i < this.attachmentsToLoad.Count; i++)
			{
				CharacterSlice.AttatchementToLoad attatchementToLoad = this.attachmentsToLoad[i];
				if (attatchementToLoad.name == attachmentName)
				{
					GameObject attachmentPrefab = attatchementToLoad.resourceRequest.asset as GameObject;
					if (attachmentPrefab != null)
					{
						GameObject attachment = UnityEngine.Object.Instantiate(attachmentPrefab);
						attachment.name = attachmentPrefab.name;
						attachment.transform.SetParent(currentTransform, false);
						attachment.SetActive(true);
					}
				}
			}
		}
		// Iterates backwards because recursion can reparent children away from currentTransform,
		// and walking down from the last index keeps the remaining indices valid.
		for (int j = currentTransform.childCount - 1; j >= 0; j--)
		{
			this.FlattenGameObjectHierarchy(currentTransform.GetChild(j), parentBody);
		}
	}

	public virtual void Destroy()
	{
		if (this.gameObject != null)
		{
			UnityEngine.Object.Destroy(this.gameObject);
			this.gameObject = null;
		}
		this.gameObject = null;
		this.forcedBiPedConnection = null;
	}

	public virtual void Update()
	{
		if (this.connectFromBody != null)
		{
			// Looks at the slice one type lower. For legs that is -1, which GetMatchingSlice
			// rejects.
			CharacterSlice matchingSlice = this.GetMatchingSlice((int)this.type - 1);
			// If the old parent is no longer the lower slice's child-joint body, the joint is
			// dropped and the old parent is made kinematic.
			if (this.connectFromBody.parentConnection != null && (matchingSlice == null || this.connectFromBody.parentConnection != matchingSlice.connectChildrenWithBody))
			{
				this.connectFromBody.jointIsConnected = false;
				this.connectFromBody.parentConnection.isKinematic = true;
				this.connectFromBody.parentConnection = null;
			}
			if (matchingSlice != null)
			{
				this.connectFromBody.parentConnection = matchingSlice.connectChildrenWithBody;
				if (this.connectFromBody.parentConnection != null)
				{
					Transform jointSocketTransform = this.connectFromBody.parentConnection.jointSocketTransform;
					if (jointSocketTransform != null)
					{
						this.connectFromBody.parentAnchorLocalPosition = jointSocketTransform.localPosition;
					}
				}
			}
			if (this.connectFromBody != null)
			{
				// The joint stays connected only while both slices are fully zoomed in (amount
				// exactly 1).
				bool bothZoomedIn = this.zoomedInAmount == 1f && matchingSlice != null && matchingSlice.zoomedInAmount == 1f;
				this.connectFromBody.jointIsConnected = bothZoomedIn;
			}
		}
	}

	private static Material GetGreyVersionOfMaterial(Material sourceMaterial)
	{
		Material material;
		if (!CharacterSlice.greyMaterials.TryGetValue(sourceMaterial, out material))
		{
			material = new Material(sourceMaterial.shader);
			material.CopyPropertiesFromMaterial(sourceMaterial);
			Color greyTint = new Color(0.36078432f, 0.36078432f, 0.36078432f, 1f);
			// Multiplies the RGB of _Color by the grey tint and leaves alpha unchanged.
			material.SetColor("_Color", material.GetColor("_Color") * greyTint);
			CharacterSlice.greyMaterials[sourceMaterial] = material;
		}
		return material;
	}

	private static Material GetFlybackVersionOfMaterial(Material sourceMaterial)
	{
		Material material;
		if (!CharacterSlice.flybackMaterials.TryGetValue(sourceMaterial, out material))
		{
			material = new Material(sourceMaterial.shader);
			material.CopyPropertiesFromMaterial(sourceMaterial);
			material.DisableKeyword("_CAN_FLYBACK_OFF");
			material.EnableKeyword("_CAN_FLYBACK_ON");
			material.SetFloat("_CAN_FLYBACK", 1f);
			CharacterSlice.flybackMaterials[sourceMaterial] = material;
		}
		return material;
	}

	private static Material GetFadeoutVersionOfMaterial(Material sourceMaterial)
	{
		Material material;
		if (!CharacterSlice.fadeoutMaterials.TryGetValue(sourceMaterial, out material))
		{
			GlobalReferences globalReferences = GlobalReferences.Instance;
			material = new Material(globalReferences.centerCutoutShader);
			material.CopyPropertiesFromMaterial(sourceMaterial);
			material.SetTexture("_DitherTex", globalReferences.ditherTexture);
			material.SetTexture("_CuttoutMask", globalReferences.blankTexture);
			CharacterSlice.fadeoutMaterials[sourceMaterial] = material;
		}
		return material;
	}

	public Material GetAlternateMaterialToUse(Material defaultMaterial)
	{
		Material material = defaultMaterial;
		// A locked slice is grey, unless it is both selected and the suggested purchase. In that
		// case it is grey only while the purchase is flashing.
		if (!this.properties.isUnlocked && !this.isBystander)
		{
			CharacterTurnTable turnTable = CharacterTurnTable.Instance;
			if (turnTable.GetSelectedSlice(this.type) == this && turnTable.GetSliceBySelectedIndex((int)this.type, turnTable.suggestedPurchasableSelectionIndex, this.beFemale, false) == this)
			{
				if (turnTable.isFlashingPurchase)
				{
					material = CharacterSlice.GetGreyVersionOfMaterial(material);
				}
			}
			else
			{
				material = CharacterSlice.GetGreyVersionOfMaterial(material);
			}
		}
		// Flyback applies to corpses while character select is open, and always to bystanders.
		if ((this.gameObject != null && this.gameObject.layer == Layers.PlayerCorpse.Index && Game.Instance.characterSelectMenuAmount > 0f) || this.isBystander)
		{
			material = CharacterSlice.GetFlybackVersionOfMaterial(material);
		}
		if (this.biPed != null && this.biPed == BiPed.Instance && Game.Instance.playerFadeAmount > 0f)
		{
			material = CharacterSlice.GetFadeoutVersionOfMaterial(material);
			material.SetFloat("_CuttoutMaskScalar", Game.Instance.playerFadeAmount * 1f);
		}
		return material;
	}

	public void UpdateMaterial()
	{
		GlobalReferences globalReferences = GlobalReferences.Instance;
		Material characterMaterial = globalReferences.characterMaterial;
		for (int i = 0; i < this.renderers.Count; i++)
		{
			CharacterSlice.CharacterMeshRenderer characterMeshRenderer = this.renderers[i];
			for (int j = 0; j < characterMeshRenderer.defaultMaterials.Length; j++)
			{
				characterMeshRenderer.activeMaterials[j] = this.GetAlternateMaterialToUse(characterMeshRenderer.defaultMaterials[j]);
			}
			characterMeshRenderer.renderer.sharedMaterials = characterMeshRenderer.activeMaterials;
		}
	}

	public CharacterSlice GetMatchingSlice(int matchingType)
	{
		if (this.type == (CharacterSlice.Type)matchingType)
		{
			return this;
		}
		if (matchingType < 0 || matchingType >= CharacterSlice.NumSliceTypes)
		{
			return null;
		}
		BiPed biPed = this.biPed;
		if (biPed != null)
		{
			if (matchingType == 0)
			{
				return biPed;
			}
			if (matchingType == 1)
			{
				return biPed.desiredBodySlice;
			}
			return biPed.desiredHeadSlice;
		}
		else
		{
			return CharacterTurnTable.Instance.GetMatchingSlice(this, matchingType);
		}
	}

	/// <summary>
	/// Refreshes materials first. While alive, not forced and built, each body is kinematic if the
	/// slice is not fully zoomed in, the legs-body-head joints are not both connected, or the body
	/// is a foot.
	/// </summary>
	public void UpdateBodyProperties()
	{
		this.UpdateMaterial();
		bool hasFallenOver = this.biPed != null && this.biPed.hasFallenOver;
		if (!hasFallenOver && this.forcedBiPedConnection == null && this.gameObject != null)
		{
			bool isChainJoined = true;
			for (int i = 0; i < 2; i++)
			{
				CharacterSlice matchingSlice = this.GetMatchingSlice(i);
				CharacterSlice matchingSlice2 = this.GetMatchingSlice(i + 1);
				if (matchingSlice == null || matchingSlice2 == null || matchingSlice2.connectFromBody == null || !matchingSlice2.connectFromBody.jointIsConnected)
				{
					isChainJoined = false;
				}
			}
			for (int j = 0; j < this.bodies.Count; j++)
			{
				CharacterRigidbody characterRigidbody = this.bodies[j];
				characterRigidbody.isKinematic = (this.zoomedInAmount < 1f || !isChainJoined || characterRigidbody.IsFoot);
			}
		}
		if (hasFallenOver || Application.isEditor)
		{
			for (int k = 0; k < this.bodies.Count; k++)
			{
				CharacterRigidbody characterRigidbody = this.bodies[k];
				// Dead settings apply only after 0.125 s of unscaled time since death. In the
				// editor, properties are reapplied on every call.
				characterRigidbody.ApplyBodyProperties(hasFallenOver && this.biPed.unscaledTimeSinceDeath > 0.125f, hasFallenOver);
			}
		}
	}

	public virtual void FixedUpdate()
	{
	}

	public CharacterRigidbody.ConnectionPair GetConnectionToOtherSlice(CharacterSlice otherSlice)
	{
		CharacterRigidbody.ConnectionPair result = default(CharacterRigidbody.ConnectionPair);
		int thisType = (int)this.type;
		int otherType = (int)otherSlice.type;
		if (Mathf.Abs(otherType - thisType) == 1)
		{
			if (thisType > otherType)
			{
				result.bodyToAddJointTo = this.connectFromBody;
				result.parentToConnectTo = otherSlice.connectChildrenWithBody;
			}
			else
			{
				result.bodyToAddJointTo = this.connectChildrenWithBody;
				result.parentToConnectTo = otherSlice.connectFromBody;
			}
		}
		return result;
	}
}
