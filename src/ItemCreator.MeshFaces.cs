/*
 * Builds a greedy-meshed surface for a voxel grid, with one method each for the up, down, forward
 * and back faces. Each generator walks the grid, and for each unvisited voxel whose face in its
 * direction is exposed it grows a rectangle of equal, exposed, unvisited voxels: first along +x,
 * then along the second axis of the face plane. Voxels are marked visited as they join, so each
 * face lands in at most one quad. Every quad appends four corners, two triangles, normals, colors,
 * material UVs, bone weights, a padded outline quad and, for default voxels, skin indices to the
 * shared MeshData. isFaceExposed decides exposure for seeds, merge candidates and the outline
 * padding.
 */
using System;
using UnityEngine;
public partial class ItemCreator : MonoBehaviour {

	/// <summary>
	/// Emits the +y faces. The scan runs y, then x, then z, and rectangles grow only toward +x and
	/// +z. As a result the seed is always the corner with the lowest x and z, and the voxels behind
	/// it in scan order are already visited.
	/// </summary>
	void generateFaceUp(VoxelData[,,] voxelCube, MeshData meshData, int boneIndex, bool exporting = false) {
		Vector3Int len = new Vector3Int(voxelCube.GetLength(0), voxelCube.GetLength(1), voxelCube.GetLength(2));
		// This visited array belongs to this call only, so quads built for other directions never
		// block merges here.
		bool[,,] visited = new bool[len.x, len.y, len.z];

		VoxelData curVoxel = null;
		VoxelData v = null;

		Vector3Int curPos, compPos;
		ColorData c;
		Vector3Int direction = new Vector3Int(0, 1, 0); //Up
		int width, height, k;
		for (int y = 0; y < len.y; y++)
			for (int x = 0; x < len.x; x++)
				for (int z = 0; z < len.z; z++) {
					curVoxel = voxelCube[x, y, z];

					curPos = new Vector3Int(x, y, z);
					if (!visited[x, y, z] && curVoxel != null) {
						// In export mode, default voxels get no faces of their own. isFaceExposed
						// still counts them as uncovering a non-default neighbour, so faces that
						// touch them are still emitted.
						if (exporting && curVoxel.IsDefaultVoxel())
							continue;
						if (!isFaceExposed(voxelCube, curPos, direction))
							continue;
						// The seed is marked before the row scan starts at x + 1, so it is never
						// tested against itself.
						visited[x, y, z] = true;
						//Look for similar blocks to group w/
						for (width = x + 1; width < len.x; width++) {
							v = voxelCube[width, y, z];
							compPos = new Vector3Int(width, y, z);
							// A candidate joins only if it is unvisited, present, not skipped for
							// export, exposed in the same direction and Equals the seed. The first
							// failure ends the row.
							if (visited[width, y, z] || v == null || (exporting && v.IsDefaultVoxel()) || !isFaceExposed(voxelCube, compPos, direction) || !curVoxel.Equals(v))
								break;
							visited[width, y, z] = true;
						}
						// width becomes the last x that matched, inclusive. For a seed at x = 2
						// whose neighbours at 3 and 4 match but 5 fails, width goes 5 → 4. If the
						// loop ran off the grid, it goes len.x → len.x - 1.
						width--;
						// Each further z row is accepted only if every cell from x to width passes
						// the same tests as the first row, so the shape stays a rectangle.
						for (height = z + 1; height < len.z; height++) {
							for (k = x; k <= width; k++) {
								v = voxelCube[k, y, height];
								compPos = new Vector3Int(k, y, height);
								if (visited[k, y, height] || v == null || (exporting && v.IsDefaultVoxel()) || !isFaceExposed(voxelCube, compPos, direction) || !curVoxel.Equals(v))
									break;
							}
							// After a full pass k is width + 1 and drops back to width. A break at
							// column j leaves j - 1, which is below width, so the row is rejected.
							k--;
							if (k != width)
								break;
							// Cells are marked only once the whole row is accepted, so a rejected
							// partial row stays free to seed or join later quads.
							for (k = x; k <= width; k++)
								visited[k, y, height] = true;
						}
						// The decrement and increment cancel. The subtractions turn the inclusive
						// end indices into counts. For example, width 4 from x = 2 gives 3 voxels,
						// and rows z = 5..6 accepted from z = 5 give height 2.
						height--;
						width++;
						height++;
						width -= x;
						height -= z;
						// The whole quad takes its color, smoothness, glow and bone weights from
						// the seed alone, so merging depends on Equals keeping those consistent.
						c = curVoxel.colorData;


						// The corners lie on the top plane (pos.y + 1). They are ordered so that
						// the cross product of (v1 - v0) and (v2 - v0) points along +y, which
						// gives both index triples (0,1,2) and (0,2,3) the same facing.
						meshData.vertices.Add(curVoxel.pos + new Vector3Int(0, 1, 0));	 //Back Left Bottom
						meshData.vertices.Add(curVoxel.pos + new Vector3Int(0, 1, height));	//Back LEft Top
						meshData.vertices.Add(curVoxel.pos + new Vector3Int(width, 1, height));  //Back Right Top
						meshData.vertices.Add(curVoxel.pos + new Vector3Int(width, 1, 0));    //Back Right Bottom

						// count is read after the four adds, so count - 4 through count - 1 are
						// exactly this quad's corners.
						var count = meshData.vertices.Count;
						// Only a fully opaque alpha of 255 goes to the opaque list. Any lower
						// alpha, even 254, sends the quad to transparentTriangles.
						if (c.color.a == 255) {
							meshData.triangles.Add(count - 4);
							meshData.triangles.Add(count - 3);
							meshData.triangles.Add(count - 2);
							meshData.triangles.Add(count - 4);
							meshData.triangles.Add(count - 2);
							meshData.triangles.Add(count - 1);
						}
						else {
							meshData.transparentTriangles.Add(count - 4);
							meshData.transparentTriangles.Add(count - 3);
							meshData.transparentTriangles.Add(count - 2);
							meshData.transparentTriangles.Add(count - 4);
							meshData.transparentTriangles.Add(count - 2);
							meshData.transparentTriangles.Add(count - 1);
						}

						// Normals, colors and UVs each receive four entries, matching the four
						// vertices, so every per-vertex list stays index-aligned with vertices.
						meshData.normals.Add(direction); meshData.normals.Add(direction); meshData.normals.Add(direction); meshData.normals.Add(direction);

						for (int i = 0; i < 4; i++) {
							meshData.vertexColors.Add(c.color);
							// The material values travel in the UV channel as fractions, so a
							// smoothness of 50 becomes u = 0.5 and a glow of 100 becomes v = 1.
							meshData.uvs.Add(new Vector2(c.smoothness / 100f, c.glow / 100f));
						}

						// Called once per quad with the seed voxel. The weights it adds are shared
						// by the whole rectangle.
						calculateBoneWeights(meshData, curVoxel);

						int jointIndex = curVoxel.jointIndex;
						Vector3 normal;
						if (boneIndex <= jointIndex)
							normal = jointNormals[jointIndex] * -1;
						else
							normal = jointNormals[boneIndex];

						// Each flag becomes 1 if at least one voxel along that border of the
						// rectangle has its sideways face exposed. A set flag pushes the matching
						// outline edge one unit outward.
						int topOne = 0;
						int leftOne = 0;
						int rightOne = 0;
						int botOne = 0;

						for (int i = 0; i < width; i++) {
							// This checks the last row (z + height - 1) for exposed +z faces. The
							// next loop checks the first row for -z faces.
							if (isFaceExposed(voxelCube, new Vector3Int(x + i, y, z + height - 1), new Vector3Int(0, 0, 1))) {
								topOne = 1;
								break;
							}
						}

						for (int i = 0; i < width; i++) {
							if (isFaceExposed(voxelCube, new Vector3Int(x + i, y, z), new Vector3Int(0, 0, -1))) {
								botOne = 1;
								break;
							}
						}

						for (int i = 0; i < height; i++) {
							// The left and right checks walk the z extent at columns x and x +
							// width - 1, the first and last columns of the rectangle.
							if (isFaceExposed(voxelCube, new Vector3Int(x, y, z + i), new Vector3Int(-1, 0, 0))) {
								leftOne = 1;
								break;
							}
						}

						for (int i = 0; i < height; i++) {
							if (isFaceExposed(voxelCube, new Vector3Int(x + width - 1, y, z + i), new Vector3Int(1, 0, 0))) {
								rightOne = 1;
								break;
							}
						}

						// The outline quad sits one unit above the face. For a 3×2 face with all
						// four sides exposed, its corners run from pos + (-1, 2, -1) to pos + (4,
						// 2, 3).
						meshData.outlineVertices.Add(curVoxel.pos + new Vector3Int(0, 1, 0) + new Vector3(-1 * leftOne, 1, -1 * botOne));
						meshData.outlineVertices.Add(curVoxel.pos + new Vector3Int(0, 1, height) + new Vector3(-1 * leftOne, 1, 1 * topOne));
						meshData.outlineVertices.Add(curVoxel.pos + new Vector3Int(width, 1, height) + new Vector3(1 * rightOne, 1, 1 * topOne));
						meshData.outlineVertices.Add(curVoxel.pos + new Vector3Int(width, 1, 0) + new Vector3(1 * rightOne, 1, -1 * botOne));

						// The indices of this quad's four corners are recorded only when the seed
						// is a default voxel. They refer to the same vertices added above.
						if (curVoxel.IsDefaultVoxel()) {
							meshData.skinVertexIndices.Add(count - 4);
							meshData.skinVertexIndices.Add(count - 3);
							meshData.skinVertexIndices.Add(count - 2);
							meshData.skinVertexIndices.Add(count - 1);
						}
					}
				}
	}
	/// <summary>
	/// Emits the -y faces by the same greedy merge as the up pass. The differences are that the
	/// corners lie on the voxel's own bottom plane (y offset 0), the outline is shifted one unit
	/// down, and the corner order is reversed.
	/// </summary>
	void generateFaceDown(VoxelData[,,] voxelCube, MeshData meshData, int boneIndex, bool exporting = false) {
		Vector3Int len = new Vector3Int(voxelCube.GetLength(0), voxelCube.GetLength(1), voxelCube.GetLength(2));
		bool[,,] visited = new bool[len.x, len.y, len.z];

		VoxelData curVoxel = null;
		VoxelData v = null;

		Vector3Int curPos, compPos;
		ColorData c;
		Vector3Int direction = new Vector3Int(0, -1, 0); //Down
		int width, height, k;
		for (int y = 0; y < len.y; y++)
			for (int x = 0; x < len.x; x++)
				for (int z = 0; z < len.z; z++) {
					curVoxel = voxelCube[x, y, z];

					curPos = new Vector3Int(x, y, z);
					if (!visited[x, y, z] && curVoxel != null) {
						if (exporting && curVoxel.IsDefaultVoxel())
							continue;
						if (!isFaceExposed(voxelCube, curPos, direction))
							continue;
						visited[x, y, z] = true;
						//Look for similar blocks to group w/
						for (width = x + 1; width < len.x; width++) {
							v = voxelCube[width, y, z];
							compPos = new Vector3Int(width, y, z);
							if (visited[width, y, z] || v == null || (exporting && v.IsDefaultVoxel()) || !isFaceExposed(voxelCube, compPos, direction) || !curVoxel.Equals(v))
								break;
							visited[width, y, z] = true;
						}
						width--;
						for (height = z + 1; height < len.z; height++) {
							for (k = x; k <= width; k++) {
								v = voxelCube[k, y, height];
								compPos = new Vector3Int(k, y, height);
								if (visited[k, y, height] || v == null || (exporting && v.IsDefaultVoxel()) || !isFaceExposed(voxelCube, compPos, direction) || !curVoxel.Equals(v))
									break;
							}
							k--;
							if (k != width)
								break;
							for (k = x; k <= width; k++)
								visited[k, y, height] = true;
						}
						height--;
						width++;
						height++;
						width -= x;
						height -= z;
						c = curVoxel.colorData;


						// The second corner runs along +x rather than +z, so the first two edges
						// give a cross product pointing along -y, flipping the facing relative to
						// the up pass.
						meshData.vertices.Add(curVoxel.pos + new Vector3Int(0, 0, 0));   //bottom back left
						meshData.vertices.Add(curVoxel.pos + new Vector3Int(width, 0, 0));   //bottom back right
						meshData.vertices.Add(curVoxel.pos + new Vector3Int(width, 0, height));  //bottom front right
						meshData.vertices.Add(curVoxel.pos + new Vector3Int(0, 0, height));  //bottom front left

						var count = meshData.vertices.Count;
						if (c.color.a == 255) {
							meshData.triangles.Add(count - 4);
							meshData.triangles.Add(count - 3);
							meshData.triangles.Add(count - 2);
							meshData.triangles.Add(count - 4);
							meshData.triangles.Add(count - 2);
							meshData.triangles.Add(count - 1);
						}
						else {
							meshData.transparentTriangles.Add(count - 4);
							meshData.transparentTriangles.Add(count - 3);
							meshData.transparentTriangles.Add(count - 2);
							meshData.transparentTriangles.Add(count - 4);
							meshData.transparentTriangles.Add(count - 2);
							meshData.transparentTriangles.Add(count - 1);
						}

						meshData.normals.Add(direction); meshData.normals.Add(direction); meshData.normals.Add(direction); meshData.normals.Add(direction);

						for (int i = 0; i < 4; i++) {
							meshData.vertexColors.Add(c.color);
							meshData.uvs.Add(new Vector2(c.smoothness / 100f, c.glow / 100f));
						}


						calculateBoneWeights(meshData, curVoxel);

						int jointIndex = curVoxel.jointIndex;
						Vector3 normal;
						if (boneIndex <= jointIndex)
							normal = jointNormals[jointIndex] * -1;
						else
							normal = jointNormals[boneIndex];

						int topOne = 0;
						int leftOne = 0;
						int rightOne = 0;
						int botOne = 0;

						for (int i = 0; i < width; i++) {
							if (isFaceExposed(voxelCube, new Vector3Int(x + i, y, z + height - 1), new Vector3Int(0, 0, 1))) {
								topOne = 1;
								break;
							}
						}

						for (int i = 0; i < width; i++) {
							if (isFaceExposed(voxelCube, new Vector3Int(x + i, y, z), new Vector3Int(0, 0, -1))) {
								botOne = 1;
								break;
							}
						}

						for (int i = 0; i < height; i++) {
							if (isFaceExposed(voxelCube, new Vector3Int(x, y, z + i), new Vector3Int(-1, 0, 0))) {
								leftOne = 1;
								break;
							}
						}

						for (int i = 0; i < height; i++) {
							if (isFaceExposed(voxelCube, new Vector3Int(x + width - 1, y, z + i), new Vector3Int(1, 0, 0))) {
								rightOne = 1;
								break;
							}
						}

						// The border flags widen the outline exactly as in the up pass, but the
						// quad is dropped to pos.y - 1, below the face.
						meshData.outlineVertices.Add(curVoxel.pos + new Vector3Int(0, 0, 0) + new Vector3(-1 * leftOne, -1, -1 * botOne));
						meshData.outlineVertices.Add(curVoxel.pos + new Vector3Int(width, 0, 0) + new Vector3(1 * rightOne, -1, -1 * botOne));
						meshData.outlineVertices.Add(curVoxel.pos + new Vector3Int(width, 0, height) + new Vector3(1 * rightOne, -1, 1 * topOne));
						meshData.outlineVertices.Add(curVoxel.pos + new Vector3Int(0, 0, height) + new Vector3(-1 * leftOne, -1, 1 * topOne));

						if (curVoxel.IsDefaultVoxel()) {
							meshData.skinVertexIndices.Add(count - 4);
							meshData.skinVertexIndices.Add(count - 3);
							meshData.skinVertexIndices.Add(count - 2);
							meshData.skinVertexIndices.Add(count - 1);
						}
					}
				}
	}

	/// <summary>
	/// Emits the +z faces. The scan runs z, then x, then y, and rectangles grow along +x and then
	/// +y, so here height counts voxels along y.
	/// </summary>
	void generateFaceForward(VoxelData[,,] voxelCube, MeshData meshData, int boneIndex, bool exporting = false) {
		Vector3Int len = new Vector3Int(voxelCube.GetLength(0), voxelCube.GetLength(1), voxelCube.GetLength(2));
		bool[,,] visited = new bool[len.x, len.y, len.z];

		VoxelData curVoxel = null;
		VoxelData v = null;

		Vector3Int curPos, compPos;
		ColorData c;
		Vector3Int direction = new Vector3Int(0, 0, 1); //Forward
		int width, height, k;
		for (int z = 0; z < len.z; z++)
			for (int x = 0; x < len.x; x++)
				for (int y = 0; y < len.y; y++) {
					curVoxel = voxelCube[x, y, z];

					curPos = new Vector3Int(x, y, z);
					if (!visited[x, y, z] && curVoxel != null) {
						if (exporting && curVoxel.IsDefaultVoxel())
							continue;
						if (!isFaceExposed(voxelCube, curPos, direction))
							continue;
						visited[x, y, z] = true;
						//Look for similar blocks to group w/
						for (width = x + 1; width < len.x; width++) {
							v = voxelCube[width, y, z];
							compPos = new Vector3Int(width, y, z);
							if (visited[width, y, z] || v == null || (exporting && v.IsDefaultVoxel()) || !isFaceExposed(voxelCube, compPos, direction) || !curVoxel.Equals(v))
								break;
							visited[width, y, z] = true;
						}
						width--;
						// Rows are stacked upward in y within the same z slice, with the same
						// accept-whole-row rule as the x/z passes.
						for (height = y + 1; height < len.y; height++) {
							for (k = x; k <= width; k++) {
								v = voxelCube[k, height, z];
								compPos = new Vector3Int(k, height, z);
								if (visited[k, height, z] || v == null || (exporting && v.IsDefaultVoxel()) || !isFaceExposed(voxelCube, compPos, direction) || !curVoxel.Equals(v))
									break;
							}
							k--;
							if (k != width)
								break;
							for (k = x; k <= width; k++)
								visited[k, height, z] = true;
						}
						height--;
						width++;
						height++;
						width -= x;
						height -= y;
						c = curVoxel.colorData;

						// The corners sit on the front plane (pos.z + 1). Their order puts the
						// cross product of the first two edges along +z.
						meshData.vertices.Add(curVoxel.pos + new Vector3Int(width, 0, 1));   	  //front bottom right
						meshData.vertices.Add(curVoxel.pos + new Vector3Int(width, height, 1));  //front top right
						meshData.vertices.Add(curVoxel.pos + new Vector3Int(0, height, 1));  	  //front top left
						meshData.vertices.Add(curVoxel.pos + new Vector3Int(0, 0, 1));   	  //front bottom left

						var count = meshData.vertices.Count;
						if (c.color.a == 255) {
							meshData.triangles.Add(count - 4);
							meshData.triangles.Add(count - 3);
							meshData.triangles.Add(count - 2);
							meshData.triangles.Add(count - 4);
							meshData.triangles.Add(count - 2);
							meshData.triangles.Add(count - 1);
						}
						else {
							meshData.transparentTriangles.Add(count - 4);
							meshData.transparentTriangles.Add(count - 3);
							meshData.transparentTriangles.Add(count - 2);
							meshData.transparentTriangles.Add(count - 4);
							meshData.transparentTriangles.Add(count - 2);
							meshData.transparentTriangles.Add(count - 1);
						}

						meshData.normals.Add(direction); meshData.normals.Add(direction); meshData.normals.Add(direction); meshData.normals.Add(direction);

						for (int i = 0; i < 4; i++) {
							meshData.vertexColors.Add(c.color);
							meshData.uvs.Add(new Vector2(c.smoothness / 100f, c.glow / 100f));
						}

						calculateBoneWeights(meshData, curVoxel);

						int jointIndex = curVoxel.jointIndex;
						Vector3 normal;
						if (boneIndex <= jointIndex)
							normal = jointNormals[jointIndex] * -1;
						else
							normal = jointNormals[boneIndex];

						int topOne = 0;
						int leftOne = 0;
						int rightOne = 0;
						int botOne = 0;

						// The border checks move to the y/x plane: the top row (y + height - 1) is
						// tested for +y exposure and the bottom row for -y.
						for (int i = 0; i < width; i++) {
							if (isFaceExposed(voxelCube, new Vector3Int(x + i, y + height - 1, z), new Vector3Int(0, 1, 0))) {
								topOne = 1;
								break;
							}
						}

						for (int i = 0; i < width; i++) {
							if (isFaceExposed(voxelCube, new Vector3Int(x + i, y, z), new Vector3Int(0, -1, 0))) {
								botOne = 1;
								break;
							}
						}

						for (int i = 0; i < height; i++) {
							if (isFaceExposed(voxelCube, new Vector3Int(x, y + i, z), new Vector3Int(-1, 0, 0))) {
								leftOne = 1;
								break;
							}
						}

						for (int i = 0; i < height; i++) {
							if (isFaceExposed(voxelCube, new Vector3Int(x + width - 1, y + i, z), new Vector3Int(1, 0, 0))) {
								rightOne = 1;
								break;
							}
						}

						// The outline is pushed one unit forward in z and widened in x and y by
						// the border flags.
						meshData.outlineVertices.Add(curVoxel.pos + new Vector3Int(width, 0, 1) + new Vector3(1 * rightOne, -1 * botOne, 1));
						meshData.outlineVertices.Add(curVoxel.pos + new Vector3Int(width, height, 1) + new Vector3(1 * rightOne, 1 * topOne, 1));
						meshData.outlineVertices.Add(curVoxel.pos + new Vector3Int(0, height, 1) + new Vector3(-1 * leftOne, 1 * topOne, 1));
						meshData.outlineVertices.Add(curVoxel.pos + new Vector3Int(0, 0, 1) + new Vector3(-1 * leftOne, -1 * botOne, 1));


						if (curVoxel.IsDefaultVoxel()) {
							meshData.skinVertexIndices.Add(count - 4);
							meshData.skinVertexIndices.Add(count - 3);
							meshData.skinVertexIndices.Add(count - 2);
							meshData.skinVertexIndices.Add(count - 1);
						}
					}
				}
	}

	/// <summary>
	/// Emits the -z faces. It uses the same z, x, y scan and x-then-y growth as the forward pass,
	/// but its corners lie on the voxel's own z plane.
	/// </summary>
	void generateFaceBack(VoxelData[,,] voxelCube, MeshData meshData, int boneIndex, bool exporting = false) {
		Vector3Int len = new Vector3Int(voxelCube.GetLength(0), voxelCube.GetLength(1), voxelCube.GetLength(2));
		bool[,,] visited = new bool[len.x, len.y, len.z];

		VoxelData curVoxel = null;
		VoxelData v = null;

		Vector3Int curPos, compPos;
		ColorData c;
		Vector3Int direction = new Vector3Int(0, 0, -1); //Back

		int width, height, k;
		for (int z = 0; z < len.z; z++)
			for (int x = 0; x < len.x; x++)
				for (int y = 0; y < len.y; y++) {
					curVoxel = voxelCube[x, y, z];

					curPos = new Vector3Int(x, y, z);
					if (!visited[x, y, z] && curVoxel != null) {
						
						if (exporting && curVoxel.IsDefaultVoxel())
							continue;
						if (!isFaceExposed(voxelCube, curPos, direction))
							continue;
						visited[x, y, z] = true;
						//Look for similar blocks to group w/
						for (width = x + 1; width < len.x; width++) {
							v = voxelCube[width, y, z];
							compPos = new Vector3Int(width, y, z);
							if (visited[width, y, z] || v == null || (exporting && v.IsDefaultVoxel()) || !isFaceExposed(voxelCube, compPos, direction) || !curVoxel.Equals(v))
								break;
							visited[width, y, z] = true;
						}
						width--;
						for (height = y + 1; height < len.y; height++) {
							for (k = x; k <= width; k++) {
								v = voxelCube[k, height, z];
								compPos = new Vector3Int(k, height, z);
								if (visited[k, height, z] || v == null || (exporting && v.IsDefaultVoxel()) || !isFaceExposed(voxelCube, compPos, direction) || !curVoxel.Equals(v))
									break;
							}
							k--;
							if (k != width)
								break;
							for (k = x; k <= width; k++)
								visited[k, height, z] = true;
						}
						height--;
						width++;
						height++;
						width -= x;
						height -= y;
						c = curVoxel.colorData;
						
						
						// Starting from the right-hand corner and moving to the left makes the
						// first-edge cross product point along -z, mirroring the forward pass.
						meshData.vertices.Add(curVoxel.pos + new Vector3Int(width, 0, 0));   	  //back bottom right
						meshData.vertices.Add(curVoxel.pos + new Vector3Int(0, 0, 0));    //back bottom left
						meshData.vertices.Add(curVoxel.pos + new Vector3Int(0, height, 0));  	  //back top left
						meshData.vertices.Add(curVoxel.pos + new Vector3Int(width, height, 0));  //back top right
						
						var count = meshData.vertices.Count;
						if (c.color.a == 255) {
							meshData.triangles.Add(count - 4);
							meshData.triangles.Add(count - 3);
							meshData.triangles.Add(count - 2);
							meshData.triangles.Add(count - 4);
							meshData.triangles.Add(count - 2);
							meshData.triangles.Add(count - 1);
						}
						else {
							meshData.transparentTriangles.Add(count - 4);
							meshData.transparentTriangles.Add(count - 3);
							meshData.transparentTriangles.Add(count - 2);
							meshData.transparentTriangles.Add(count - 4);
							meshData.transparentTriangles.Add(count - 2);
							meshData.transparentTriangles.Add(count - 1);
						}

						meshData.normals.Add(direction); meshData.normals.Add(direction); meshData.normals.Add(direction); meshData.normals.Add(direction);

						for (int i = 0; i < 4; i++) {
							meshData.vertexColors.Add(c.color);
							meshData.uvs.Add(new Vector2(c.smoothness / 100f, c.glow / 100f));
						}

						calculateBoneWeights(meshData, curVoxel);

						int jointIndex = curVoxel.jointIndex;
						Vector3 normal;
						if (boneIndex <= jointIndex)
							normal = jointNormals[jointIndex] * -1;
						else
							normal = jointNormals[boneIndex];

						int topOne = 0;
						int leftOne = 0;
						int rightOne = 0;
						int botOne = 0;

						for (int i = 0; i < width; i++) {
							if (isFaceExposed(voxelCube, new Vector3Int(x + i, y + height - 1, z), new Vector3Int(0, 1, 0))) {
								topOne = 1;
								break;
							}
						}

						for (int i = 0; i < width; i++) {
							if (isFaceExposed(voxelCube, new Vector3Int(x + i, y, z), new Vector3Int(0, -1, 0))) {
								botOne = 1;
								break;
							}
						}

						for (int i = 0; i < height; i++) {
							if (isFaceExposed(voxelCube, new Vector3Int(x, y + i, z), new Vector3Int(-1, 0, 0))) {
								leftOne = 1;
								break;
							}
						}

						for (int i = 0; i < height; i++) {
							if (isFaceExposed(voxelCube, new Vector3Int(x + width - 1, y + i, z), new Vector3Int(1, 0, 0))) {
								rightOne = 1;
								break;
							}
						}

						// The outline is pushed one unit back in z, with the same x/y widening as
						// the forward pass.
						meshData.outlineVertices.Add(curVoxel.pos + new Vector3Int(width, 0, 0) + new Vector3(1 * rightOne, -1 * botOne, -1));
						meshData.outlineVertices.Add(curVoxel.pos + new Vector3Int(0, 0, 0) + new Vector3(-1 * leftOne, -1 * botOne, -1));
						meshData.outlineVertices.Add(curVoxel.pos + new Vector3Int(0, height, 0) + new Vector3(-1 * leftOne, 1 * topOne, -1));
						meshData.outlineVertices.Add(curVoxel.pos + new Vector3Int(width, height, 0) + new Vector3(1 * rightOne, 1 * topOne, -1));

						if (curVoxel.IsDefaultVoxel()) {
							meshData.skinVertexIndices.Add(count - 4);
							meshData.skinVertexIndices.Add(count - 3);
							meshData.skinVertexIndices.Add(count - 2);
							meshData.skinVertexIndices.Add(count - 1);
						}
					}
				}
	}
	/// <summary>
	/// Reports whether the face of the voxel at curPos in the given direction can be seen. It
	/// returns false if there is no voxel at curPos. It returns true if the neighbour is off the
	/// grid, absent, or a default voxel next to a non-default one. It also returns true if an
	/// opaque voxel meets a translucent one. Every other case returns false.
	/// </summary>
	bool isFaceExposed(VoxelData[,,] voxelCube, Vector3Int curPos, Vector3Int direction) {
		//Handle edge Cases (boundaries)
		Vector3Int checkPos = curPos + direction;
		VoxelData curVoxel = voxelCube[curPos.x, curPos.y, curPos.z];
		if (curVoxel == null)
			return false;
		// Any face on the grid boundary counts as exposed, so the outer shell of a full grid is
		// always drawn.
		if (checkPos.x < 0 || checkPos.x >= voxelCube.GetLength(0) || checkPos.y < 0 || checkPos.y >= voxelCube.GetLength(1) || checkPos.z < 0 || checkPos.z >= voxelCube.GetLength(2))
			return true;
		VoxelData v = voxelCube[checkPos.x, checkPos.y, checkPos.z];
		// A default neighbour uncovers a non-default voxel, but two default voxels hide each
		// other's shared face.
		if (v == null || (!curVoxel.IsDefaultVoxel() && v.IsDefaultVoxel()))
			return true;
		// Only the opaque side of an opaque/translucent pair is exposed. A translucent voxel
		// beside an opaque one, or beside another translucent one, returns false and draws no face
		// there.
		if (v != null && curVoxel.colorData.color.a == 255 && v.colorData.color.a < 255)
			return true;
		return false;

	}


}
