/*
 * Holds a mesh together with editable arrays of its vertices and normals.
 */
using UnityEngine;

namespace UnityStandardAssets.Water
{
	public class MeshContainer
	{
		public Mesh mesh;
		public Vector3[] vertices;
		public Vector3[] normals;

		public MeshContainer(Mesh m)
		{
			mesh = m;
			vertices = m.vertices;
			normals = m.normals;
		}

		/// <summary>
		/// Mesh.vertices and Mesh.normals return copies, so edits to the arrays reach the mesh only
		/// when they are assigned back here.
		/// </summary>
		public void Update()
		{
			mesh.vertices = vertices;
			mesh.normals = normals;
		}
	}
}
