/*
 * Checks the graphics helpers on objects built here: merging pieces into skinned meshes, OBJ
 * export, texture blending, UV offset scrolling, atlas UV mapping and baking scale into vertices.
 * Static helpers build the quads, objects, materials and textures and compare colours; each test
 * runs player-loop frames and reads the results back.
 */
using System.IO;
using JalbeVio;
using JalbeVio.Graphics;
using JalbeVio.Pause;
using UnityEngine;
using Xunit;

public class GraphicsToolTests : ManagerScene
{
	/// <summary>
	/// The expected UVs fit each SpriteData as x, y, width, height: Ball spans u 0.5 to 0.75 and v
	/// 0 to 0.5.
	/// </summary>
	public static class Sheet
	{
		public static SpriteData Ball = new SpriteData(0.5f, 0, 0.25f, 0.5f);
		public static SpriteData Goal = new SpriteData(0, 0.5f, 0.25f, 0.25f);
	}

	/// <summary>
	/// Builds a unit square on the XZ plane, repeated copies times: vertex i has x = i % 2 − 0.5
	/// and z = i / 2 % 2 − 0.5, with UVs on the same 0/1 pattern.
	/// </summary>
	static Mesh Quad(int copies = 1)
	{
		Vector3[] vertices = new Vector3[4 * copies];
		Vector2[] uv = new Vector2[4 * copies];
		for (int i = 0; i < vertices.Length; ++i)
		{
			vertices[i] = new Vector3(i % 2 - 0.5f, 0, i / 2 % 2 - 0.5f);
			uv[i] = new Vector2(i % 2, i / 2 % 2);
		}
		Mesh mesh = new Mesh();
		mesh.vertices = vertices;
		mesh.uv = uv;
		// Larger meshes carry vertices only, e.g. 8500 copies give 34000.
		if (copies == 1) mesh.triangles = new[] { 0, 2, 1, 2, 3, 1 };
		return mesh;
	}

	static MeshFilter Piece(string name, Mesh mesh, Material material)
	{
		GameObject go = new GameObject(name);
		MeshFilter filter = go.AddComponent<MeshFilter>();
		filter.sharedMesh = mesh;
		go.AddComponent<MeshRenderer>().sharedMaterial = material;
		return filter;
	}

	static Material Named(string name)
	{
		Material material = new Material(Shader.Find("Diffuse"));
		material.name = name;
		return material;
	}

	[Fact]
	public void MeshesMergeIntoOneSkinnedMeshWithABonePerPieceAndFullMergersSpill()
	{
		// Each piece becomes a bone, and its triangles are offset by the vertices merged before
		// it: the right quad's 0,2,1,2,3,1 become 4,6,5,6,7,5, and vertex 4 is weighted to bone 1.
		// The first piece's material is kept, and the two big pieces are expected in separate
		// mergers, Big and Big_1.
		MeshMergerManager manager = Singleton<MeshMergerManager>.Instance;
		Material stone = Named("Stone");
		MeshFilter left = Piece("Left", Quad(), stone), right = Piece("Right", Quad(), Named("Wood"));
		manager.AddMeshFilterToMerge("Walls", left);
		manager.AddMeshFilterToMerge("Walls", right);
		manager.AddMeshFilterToMerge("Big", Piece("Big1", Quad(8500), stone));
		manager.AddMeshFilterToMerge("Big", Piece("Big2", Quad(8500), stone));

		// Pieces are merged on a frame, not when they are added.
		PlayerLoop.RunFrame();
		Transform root = Finder.FindRoot("MeshMergerManager");
		SkinnedMeshRenderer walls = root.Find("Walls").GetComponent<MeshMerger>().MeshRenderer;
		Assert.Equal(new[] { 0, 2, 1, 2, 3, 1, 4, 6, 5, 6, 7, 5 }, walls.sharedMesh.triangles);
		Assert.Equal(new[] { left.transform, right.transform }, walls.bones);
		Assert.Equal(1, walls.sharedMesh.boneWeights[4].boneIndex0);
		Assert.Same(stone, walls.sharedMaterial);
		Assert.Equal(34000, root.Find("Big").GetComponent<MeshMerger>().VertexCount);
		Assert.Equal(34000, root.Find("Big_1").GetComponent<MeshMerger>().VertexCount);

		// A mesh-filter refresh plus a frame leaves Walls with the left quad's four vertices and
		// one merged mesh.
		right.gameObject.SetActive(false);
		manager.AskForRefresh("", MeshMerger.ERefresh.MeshFilters);
		PlayerLoop.RunFrame();
		Assert.Equal(4, walls.sharedMesh.vertexCount);
		Assert.Equal(1, root.Find("Walls").GetComponent<MeshMerger>().MergedMeshesCount);
	}

	[Fact]
	public void AMeshIsWrittenAsObjTextWithOneBasedFaces()
	{
		Mesh triangle = new Mesh();
		triangle.vertices = new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 0, 1) };
		triangle.normals = new[] { Vector3.up, Vector3.up, Vector3.up };
		triangle.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1) };
		// Faces are one-based, with one index for vertex, UV and normal, so triangle 0,2,1 gives f
		// 1/1/1 3/3/3 2/2/2.
		triangle.triangles = new[] { 0, 2, 1 };
		MeshFilter filter = Piece("Tri", triangle, Named("Wood"));

		Assert.Equal("g Tri\nv 0 0 0\nv 1 0 0\nv 0 0 1\n\nvn 0 1 0\nvn 0 1 0\nvn 0 1 0\n\nvt 0 0\nvt 1 0\nvt 0 1\n\nusemtl Wood\nusemap Wood\nf 1/1/1 3/3/3 2/2/2\n",
			ObjExporter.MeshToString(filter));

		MeshMergerManager manager = Singleton<MeshMergerManager>.Instance;
		// The exported file is named and grouped after the merger, and its vertices are in world
		// space: vertex (0,0,0), moved to (5,0,5), is written as v 5 0 5.
		filter.transform.position = new Vector3(5, 0, 5);
		manager.AddMeshFilterToMerge("Floor", filter);
		PlayerLoop.RunFrame();
		manager.ExportAsObjs(Application.persistentDataPath);
		string obj = File.ReadAllText(Path.Combine(m_DataPath, "Floor.obj"));
		Assert.StartsWith("g Floor\nv 5 0 5\n", obj);
		Assert.Contains("\nf 1/1/1 3/3/3 2/2/2\n", obj);
	}

	[Fact]
	public void BlendingScalesEachTextureByItsFactorAndCentresTheSmallerOne()
	{
		// The expected pixel is source × source alpha + destination × (1 − source alpha): red 0.5,
		// blue 0.5, alpha 0.5×0.5 + 1×0.5 = 0.75.
		Texture2D red = Filled(2, 1, new Color(1, 0, 0, 0.5f)), blue = Filled(2, 1, new Color(0, 0, 1, 1));
		TextureBlender blender = new TextureBlender();
		blender.BlendAndSaveTextures(red, blue, m_DataPath, "mix.png");
		Texture2D saved = new Texture2D(1, 1, TextureFormat.ARGB32, false);
		saved.LoadImage(File.ReadAllBytes(Path.Combine(m_DataPath, "mix.png")));
		Assert.True(Close(new Color(0.5f, 0, 0.5f, 0.75f), saved.GetPixel(1, 0)));

		// One/Zero keeps only the source, centred at column 1 of the 3-wide result; column 0,
		// which the source does not cover, is expected white with zero alpha.
		blender.SrcFactor = TextureBlender.EBlendFactor.One;
		blender.DstFactor = TextureBlender.EBlendFactor.Zero;
		Texture2D padded = blender.BlendTextures(Filled(1, 1, Color.black), Filled(3, 1, Color.white));
		Assert.True(Close(new Color(1, 1, 1, 0), padded.GetPixel(0, 0)));
		Assert.True(Close(Color.black, padded.GetPixel(1, 0)));

		// The saturated source alpha min(0.8, 1 − 0.5) = 0.5 scales the white source to 0.5, while
		// its alpha stays 0.8.
		blender.SrcFactor = TextureBlender.EBlendFactor.SrcAlphaSat;
		Texture2D saturated = blender.BlendTextures(Filled(1, 1, new Color(1, 1, 1, 0.8f)), Filled(1, 1, new Color(0, 0, 0, 0.5f)));
		Assert.True(Close(new Color(0.5f, 0.5f, 0.5f, 0.8f), saturated.GetPixel(0, 0)));
	}

	static Texture2D Filled(int width, int height, Color color)
	{
		Texture2D texture = new Texture2D(width, height, TextureFormat.ARGB32, false);
		for (int x = 0; x < width; ++x) for (int y = 0; y < height; ++y) texture.SetPixel(x, y, color);
		return texture;
	}

	/// <summary>
	/// Sums the four channel differences; the 0.02 bound absorbs 8-bit rounding, such as 0.5 stored
	/// as 128/255.
	/// </summary>
	static bool Close(Color expected, Color actual)
	{
		return Mathf.Abs(expected.r - actual.r) + Mathf.Abs(expected.g - actual.g) + Mathf.Abs(expected.b - actual.b) + Mathf.Abs(expected.a - actual.a) < 0.02f;
	}

	[Fact]
	public void AnOffsetScrollsPerSecondFreezesWhileTheGameIsPausedAndSnakesOnACosine()
	{
		MeshFilter plane = Piece("Plane", Quad(), Named("Water"));
		ModifyOffsetUV scroll = plane.gameObject.AddComponent<ModifyOffsetUV>();
		scroll.m_OffsetModifier = new Vector3(0.5f, 0.25f, 0);
		PauseManager pause = Singleton<PauseManager>.Instance;

		PlayerLoop.RunFrames(60);
		Vector2 offset = plane.renderer.material.mainTextureOffset;
		Assert.Equal(0.5f, offset.x, 3);
		Assert.Equal(0.25f, offset.y, 3);
		pause.Pause(PauseManager.ELayer.Game);
		PlayerLoop.RunFrames(30);
		Assert.Equal(offset, plane.renderer.material.mainTextureOffset);
		pause.Resume(PauseManager.ELayer.Game, (int)PauseManager.EPauseController.AnyController);

		// x keeps scrolling from 0.5 to 1, and y becomes 0.2·cos(3) instead of adding to 0.25; the
		// phase fits z times the scrolled x, 3 × 1.
		scroll.m_Style = ModifyOffsetUV.EStyle.HorizontalSnake;
		scroll.m_OffsetModifier = new Vector3(0.5f, 0.2f, 3);
		PlayerLoop.RunFrames(60);
		offset = plane.renderer.material.mainTextureOffset;
		Assert.Equal(1, offset.x, 3);
		Assert.Equal(0.2f * Mathf.Cos(3), offset.y, 3);
	}

	[Fact]
	public void AVerticalSnakeClimbsAtItsYSpeedAndSwaysByItsXAmplitude()
	{
		MeshFilter plane = Piece("Plane", Quad(), Named("Water"));
		ModifyOffsetUV scroll = plane.gameObject.AddComponent<ModifyOffsetUV>();
		// The sway 0.2·sin(1.5) fits z times the scrolled y, 3 × 0.5.
		scroll.m_Style = ModifyOffsetUV.EStyle.VerticalSnake;
		scroll.m_OffsetModifier = new Vector3(0.2f, 0.5f, 3);

		PlayerLoop.RunFrames(60);
		Vector2 offset = plane.renderer.material.mainTextureOffset;
		Assert.Equal(0.5f, offset.y, 3);
		Assert.Equal(0.2f * Mathf.Sin(1.5f), offset.x, 3);
	}

	[Fact]
	public void ASpriteNameMapsTheMeshUVsIntoItsRegionAndBack()
	{
		// The test expects the sprite to be taken from the object's name without (Clone), and the
		// atlas from the material name.
		ModifyUV.PushClassToAtlasTable(typeof(Sheet));
		MeshFilter quad = Piece("Ball(Clone)", Quad(), Named(typeof(Sheet) + "_iDevice (Instance)"));
		ModifyUV sprite = quad.gameObject.AddComponent<ModifyUV>();

		PlayerLoop.RunFrame();
		Assert.Equal(new[] { new Vector2(0.5f, 0), new Vector2(0.75f, 0), new Vector2(0.5f, 0.5f), new Vector2(0.75f, 0.5f) }, quad.mesh.uv);
		// A true first flag reverses u inside Goal's region, which spans u 0 to 0.25 and v 0.5 to
		// 0.75.
		sprite.SetName("Goal", true, false);
		Assert.Equal(new[] { new Vector2(0.25f, 0.5f), new Vector2(0, 0.5f), new Vector2(0.25f, 0.75f), new Vector2(0, 0.75f) }, quad.mesh.uv);
		sprite.SetName("Ball", false, false);
		Assert.Equal(new Vector2(0.75f, 0.5f), quad.mesh.uv[3]);
		sprite.enabled = false;
		Assert.Equal(new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) }, quad.mesh.uv);
	}

	[Fact]
	public void AQuadTakesItsTransformScaleIntoItsVertices()
	{
		// Baking (3,5,2) turns x ±0.5 into ±1.5 and z ±0.5 into ±1, then resets localScale; y is
		// 0, so the 5 leaves no trace.
		MeshFilter quad = Piece("Quad", Quad(), Named("Grass"));
		quad.transform.localScale = new Vector3(3, 5, 2);

		MeshScaler.AdaptTransformScaleToMesh(quad.transform);
		Assert.Equal(Vector3.one, quad.transform.localScale);
		Assert.Equal(new[] { new Vector3(-1.5f, 0, -1), new Vector3(1.5f, 0, -1), new Vector3(-1.5f, 0, 1), new Vector3(1.5f, 0, 1) }, quad.mesh.vertices);
		Assert.Equal(new Vector3(3, 0, 2), quad.mesh.bounds.size);

		MeshScaler.ScaleMesh(quad.mesh, Vector3.one);
		Assert.Equal(1.5f, quad.mesh.vertices[1].x);
	}
}
