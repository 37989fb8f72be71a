// Stand-in for the engine's Transform: a local position, rotation and scale under an optional parent.
using System.Collections.Generic;
using SN = System.Numerics;

namespace UnityEngine
{
	public class Transform : Component
	{
		internal readonly List<Transform> children = new List<Transform>();
		private Transform mParent;
		private Quaternion mLocalRotation = Quaternion.identity;

		public Vector3 localPosition;
		public Vector3 localScale = new Vector3(1, 1, 1);

		// Setting the parent keeps the local values.
		public Transform parent
		{
			get { return mParent; }
			// Unity's setter instead keeps the world position, rotation and scale, adjusting the
			// local values.
			set
			{
				if (mParent != null)
				{
					mParent.children.Remove(this);
				}
				mParent = value;
				if (value != null)
				{
					value.children.Add(this);
				}
			}
		}

		public int childCount
		{
			get { return children.Count; }
		}

		public Transform GetChild(int index)
		{
			return children[index];
		}

		public Quaternion localRotation
		{
			get { return mLocalRotation; }
			set { mLocalRotation = Quaternion.From(SN.Quaternion.Normalize(value.N)); }
		}

		public Quaternion rotation
		{
			get { return parent == null ? localRotation : parent.rotation * localRotation; }
		}

		public Vector3 position
		{
			get { return localToWorldMatrix.MultiplyPoint(Vector3.zero); }
			set { localPosition = parent == null ? value : parent.localToWorldMatrix.inverse.MultiplyPoint(value); }
		}

		public Vector3 right { get { return rotation * new Vector3(1, 0, 0); } }
		public Vector3 up { get { return rotation * new Vector3(0, 1, 0); } }
		public Vector3 forward { get { return rotation * new Vector3(0, 0, 1); } }

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				SN.Matrix4x4 local = SN.Matrix4x4.CreateScale(localScale.N) * SN.Matrix4x4.CreateFromQuaternion(localRotation.N) * SN.Matrix4x4.CreateTranslation(localPosition.N);
				return new Matrix4x4 { N = parent == null ? local : local * parent.localToWorldMatrix.N };
			}
		}
	}
}
