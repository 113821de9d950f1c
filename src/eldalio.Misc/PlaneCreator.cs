using UnityEngine;

namespace eldalio.Misc
{
	/// <summary>
	/// Convenience class for dynamically creating planes of arbitrary size
	/// </summary>
	public class PlaneCreator
	{
		public struct PlaneConfig
		{
			public float? Width, Height;
			public int? Rows, Cols;
			public Vector2? Pivot;
			public Rect? UVRect;
		}

		/// <summary>
		/// Create a plane using the default width, height (1, 1) and pivot (0.5, 0.5) values
		/// </summary>
		public static Mesh CreatePlane(int rows, int cols)
		{
			return CreatePlane(rows, cols, new Vector2(0.5f, 0.5f));
		}

		/// <summary>
		/// Create a plane using the default width, height (1, 1) values
		/// </summary>
		public static Mesh CreatePlane(int rows, int cols, Vector2 pivot)
		{
			return CreatePlane(rows, cols, pivot, new Rect(0.0f, 0.0f, 1.0f, 1.0f));
		}

		/// <summary>
		/// Create a plane using the default width, height (1, 1) values
		/// </summary>
		public static Mesh CreatePlane(int rows, int cols, Vector2 pivot, Rect uvRect)
		{
			return CreatePlane(new PlaneConfig()
				{
					Rows = rows,
					Cols = cols,
					Pivot = pivot,
					UVRect = uvRect
				});
		}

		/// <summary>
		/// Create a plane using the default width, height (1, 1), pivot (0.5, 0.5) and uvRect (0.0, 0.0, 1.0, 1.0) values
		/// and 2 rows and columns
		/// </summary>
		public static Mesh CreatePlane(PlaneConfig config)
		{
			float width = config.Width ?? 1.0f;
			float height = config.Height ?? 1.0f;
			int rows = config.Rows ?? 2;
			int cols = config.Cols ?? 2;
			Vector2 pivot = config.Pivot ?? new Vector2(0.5f, 0.5f);
			Rect uvRect = config.UVRect ?? new Rect(0.0f, 0.0f, 1.0f, 1.0f);

			// Rows and Cols count vertices per side, so the divisions below need at least two;
			// smaller values give null instead of a mesh.
			if (rows < 2 || cols < 2)
				return null;

			var mesh = new Mesh();

			int vertCount = rows * cols;
			var verts = new Vector3[vertCount];
			var uvs = new Vector2[vertCount];
			var normals = new Vector3[vertCount];
			var triangles = new int[vertCount * 2 * 3];

			int ti = 0;
			var normal = Vector3.up;

			for (int row = 0; row < rows; row++)
			{
				// Fraction from 0 to 1 along the grid; rows = 3 gives 0, 0.5, 1.
				float rowPrc = ((float)row) / (rows - 1);
				float rowDiff = rowPrc - pivot.y;

				for (int col = 0; col < cols; col++)
				{
					float colPrc = ((float)col) / (cols - 1);
					float colDiff = colPrc - pivot.x;
					int vertIndex = row * cols + col;

					// Subtracting the pivot shifts the grid: width 1 and pivot.x 0.5 give x from
					// -0.5 to 0.5, in the XZ plane.
					verts[vertIndex].x = colDiff * width;
					verts[vertIndex].y = 0.0f;
					verts[vertIndex].z = rowDiff * height;

					normals[vertIndex] = normal;

					uvs[vertIndex].x = uvRect.x + colPrc * uvRect.width;
					uvs[vertIndex].y = uvRect.y + rowPrc * uvRect.height;

					// Each vertex not on the last row or column starts one quad made of two
					// triangles.
					if (row < (rows - 1) && col < (cols - 1))
					{
						int a = vertIndex;
						int b = vertIndex + cols + 1;
						int c = vertIndex + cols;
						int d = vertIndex + 1;

						// Seen from +y these triangles wind clockwise, which Unity treats as
						// front-facing, matching the up normals.
						triangles[ti++] = b;
						triangles[ti++] = a;
						triangles[ti++] = c;

						triangles[ti++] = a;
						triangles[ti++] = b;
						triangles[ti++] = d;
					}
				}
			}

			// Vertices are set before triangles because Unity rejects indices beyond the current
			// vertex count.
			mesh.vertices = verts;
			mesh.uv = uvs;
			mesh.triangles = triangles;
			mesh.normals = normals;

			return mesh;
		}
	}
}
