/*
 * Holds the recording buffers for one Transform: per-frame position, scale and rotation arrays
 * sized by Defs.recordFrames, saved values including physics velocities, and flags that choose
 * what gets recorded. spriteRendererActive is left unallocated here, unlike the three transform
 * arrays.
 */
using System;
using UnityEngine;

public class RecordObject
{
	[Flags]
	public enum RecordFlags
	{
		RecordNone = 0x0,
		RecordPosition = 0x1,
		RecordRotation = 0x2,
		SavePhysics = 0x4,
		RecordEnabled = 0x8,
		RecordSpriteRendererActive = 0x10,
		LocalTransform = 0x20,	// position & rotation are recorded as local values
		ActiveState = RecordEnabled,	// the GameObject's active state
		/// <summary>
		/// Same value as RecordDefaults, so code testing either one sees position and rotation
		/// together.
		/// </summary>
		RecordTransform = RecordPosition | RecordRotation,
		
		RecordDefaults = RecordPosition | RecordRotation	// record position & rotation by default
	}

	public RecordFlags recordFlags;

	public Transform transform;
	public Vector3[] position = new Vector3[Defs.recordFrames];
	public Vector3[] scale = new Vector3[Defs.recordFrames];
	public Quaternion[] rotation = new Quaternion[Defs.recordFrames];
	public bool[] spriteRendererActive;

	public Vector3 savedPosition;
	public Vector3 savedScale;
	public Quaternion savedRotation;
	public Vector3 savedPhysicsVelocity;
	public Vector3 savedPhysicsAngularVelocity;
	public bool active = false;

	public SpriteRenderer spriteRenderer;
}
