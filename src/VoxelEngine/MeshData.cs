/*
 * Holds mesh arrays with four vertices and six indices per quad. It copies either all of them or a
 * run of quads onto a Unity Mesh.
 */
using System;
using UnityEngine;

namespace VoxelEngine
{
	public class MeshData
	{
		public Vector3[] vertices;
		public int[] triangles;
		public Color32[] colors32;
		public Vector3[] normals;

		internal void Apply(Mesh mesh)
		{
			// Clearing first drops the old triangles, so old indices never point past a smaller
			// new vertex array; triangles are set last for the same reason.
			if (mesh.vertexCount > 0)
				mesh.Clear();
			
			mesh.vertices = vertices;
			mesh.colors32 = colors32;
			mesh.normals = normals;
			mesh.triangles = triangles;
		}

		internal void Apply(Mesh mesh, int quadIndex, int quadCount)
		{
			int totalQuads = this.vertices.Length/4;
			// Clamped to the quads that are left. With 10 quads, index 8 and count 5, it copies 2
			// quads, 8 vertices and 12 indices.
			quadCount = Mathf.Min(totalQuads-quadIndex, quadCount);
			Vector3[] vertices;
			int[] triangles;
			Color32[] colors32;
			Vector3[] normals;

			vertices = new Vector3[quadCount*4];
			triangles = new int[quadCount*6];
			colors32 = new Color32[quadCount*4];
			normals = new Vector3[quadCount*4];

			Array.Copy(this.vertices, quadIndex*4, vertices, 0, quadCount*4);
			// Triangle indices count from the slice's first vertex.
			for (int i = 0; i < quadCount*6; i++)
				triangles[i] = this.triangles[quadIndex*6 + i] - quadIndex*4;
			Array.Copy(this.colors32, quadIndex*4, colors32, 0, quadCount*4);
			Array.Copy(this.normals, quadIndex*4, normals, 0, quadCount*4);

			if (mesh.vertexCount > 0)
				mesh.Clear();
			
			mesh.vertices = vertices;
			mesh.colors32 = colors32;
			mesh.normals = normals;
			mesh.triangles = triangles;
		}
	}
}
