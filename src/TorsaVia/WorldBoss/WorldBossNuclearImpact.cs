/*
 * Plays a layered ground-impact explosion on a battler. AnimStart places the object at the host's
 * animation points, hides its sprite, and builds shared meshes and materials. It then creates
 * every smoke, flame, rock, ember and fissure piece hidden, takes a camera lease, plays the sound
 * and starts Play. Play advances one clock and, after a short hold, recomputes every piece each
 * frame purely from the time since the strike, while the camera shake decays. At the end
 * everything is hidden, the lease is disposed and Finish invokes the completion callback once;
 * OnDestroy also destroys the owned meshes and materials and calls Finish.
 */
#pragma warning disable 219,414
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TorsaVia.WorldBoss
{
	public sealed class WorldBossNuclearImpact : MonoBehaviour, I_Anim
	{
		/// <summary>
		/// Multiplies Time.deltaTime in Play, so the 3.55 clock takes about 1.78 real seconds when
		/// BattleFxReplay.PresentationSpeed is 1 or less.
		/// </summary>
		public static readonly float PlaybackRate = 2;

		public Texture2D smokeTexture;
		public Texture2D fireTexture;
		public Sprite[] frames;
		public AudioClip sound;

		/// <summary>
		/// Each list is one group sampled by its own method; for puffs kind 0 to 3 selects canopy,
		/// stem, ring and grit, and for flames kind 0 to 2 selects column, lick and burst.
		/// </summary>
		private readonly List<Piece> puffs = new List<Piece>(), flames = new List<Piece>(), rocks = new List<Piece>(), embers = new List<Piece>();
		private readonly List<LineRenderer> fissures = new List<LineRenderer>();
		/// <summary>
		/// Collects every mesh built here so OnDestroy can destroy them.
		/// </summary>
		private readonly List<Mesh> ownedMeshes = new List<Mesh>();
		private Material smokeMat, fireMat, rockMat, lineMat, flashMat;
		private Piece flash;
		private Mesh quad, fireGrid;
		/// <summary>
		/// With a constant seed, each instance draws the same sequence, so the layout repeats as
		/// long as the Make and R calls keep their order in AnimStart; reordering them shifts every
		/// later value.
		/// </summary>
		private System.Random rng = new System.Random(8152026);
		private Camera battleCamera;
		/// <summary>
		/// groundOffset is the ground animation point in this transform's local space; it stays
		/// zero when there is no Battler host.
		/// </summary>
		private Vector3 originalCamera, centeredCamera, groundOffset;
		private bool ownsCamera, completed;
		private Action completion;
		private WorldBossNuclearCamera.Lease cameraLease;
		private int layer;

		/// <summary>
		/// Each call advances the shared rng; for example R(0, .045) with a draw of .5 gives .0225.
		/// </summary>
		private float R(float min, float max) { return Mathf.Lerp(min, max, (float)rng.NextDouble()); }

		// These curves keep the deliberate changes in velocity that give a
		// detonation its rhythm without jumping between simulation states.
		private static float Ease(float x) { return 1 - Mathf.Exp(-Mathf.Max(0, x)); }
		/// <summary>
		/// Returns 1 before start, 0 after end and a smoothstep fall between; Tail(2.7, 2.35, 3.18)
		/// gives InverseLerp ≈ .42, smoothstep ≈ .38, so ≈ .62. Ease(1) ≈ .63, and negative inputs
		/// give 0.
		/// </summary>
		private static float Tail(float t, float start, float end) { return 1 - Mathf.SmoothStep(0, 1, Mathf.InverseLerp(start, end, t)); }
		/// <summary>
		/// Rises from 0 to 1 over the first duration seconds; Birth(.05, .1) = .5.
		/// </summary>
		private static float Birth(float age, float duration) { return Mathf.SmoothStep(0, 1, Mathf.Clamp01(age / duration)); }

		/// <summary>
		/// Builds a 1×1 quad centred on the origin with UVs 0 to 1; Make uses it when no mesh is
		/// given.
		/// </summary>
		private Mesh QuadMesh()
		{
			var mesh = new Mesh();
			mesh.vertices = new[] { new Vector3(-.5f, -.5f, 0), new Vector3(.5f, -.5f, 0), new Vector3(.5f, .5f, 0), new Vector3(-.5f, .5f, 0) };
			mesh.uv = new[] { Vector2.zero, Vector2.right, Vector2.one, Vector2.up };
			mesh.triangles = new[] { 0, 1, 2, 0, 2, 3 };
			mesh.RecalculateBounds();
			ownedMeshes.Add(mesh);
			return mesh;
		}

		// A subdivided grid gives vertex-displacement shaders some geometry.
		private Mesh FireGrid()
		{
			var vertices = new List<Vector3>();
			var uvs = new List<Vector2>();
			var triangles = new List<int>();
			// Builds 9 columns by 16 rows, 144 vertices spanning -0.5 to 0.5 on both axes.
			for (int y = 0; y <= 15; y++)
				for (int x = 0; x <= 8; x++)
				{
					float u = x / 8f, v = y / 15f;
					vertices.Add(new Vector3(u - .5f, v - .5f));
					uvs.Add(new Vector2(u, v));
				}
			for (int y = 0; y < 15; y++)
				for (int x = 0; x < 8; x++)
				{
					// i is the lower-left vertex of cell (x, y), and the row stride is 9; each of
					// the 8×15 cells becomes two triangles.
					int i = y * 9 + x;
					triangles.AddRange(new[] { i, i + 1, i + 9 + 1, i, i + 9 + 1, i + 9 });
				}
			var mesh = new Mesh();
			mesh.SetVertices(vertices);
			mesh.SetUVs(0, uvs);
			mesh.SetTriangles(triangles, 0);
			mesh.RecalculateBounds();
			// Widens the culling bounds beyond the 1×1 grid so vertices moved by a shader still
			// fall inside them.
			mesh.bounds = new Bounds(Vector3.zero, new Vector3(2, 2, 1));
			ownedMeshes.Add(mesh);
			return mesh;
		}

		/// <summary>
		/// Creates a hidden child renderer with a random seed in 0 to 100. It needs layer and quad
		/// to be set first, and the Sample methods alone switch it on.
		/// </summary>
		private Piece Make(string name, Material material, int order, Mesh mesh = null)
		{
			var go = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer));
			go.transform.SetParent(transform, false);
			go.GetComponent<MeshFilter>().sharedMesh = mesh ?? quad;
			var p = new Piece { tr = go.transform, renderer = go.GetComponent<MeshRenderer>(), seed = R(0, 100) };
			p.renderer.sharedMaterial = material;
			p.renderer.sortingLayerID = layer;
			p.renderer.sortingOrder = order;
			p.renderer.enabled = false;
			return p;
		}

		/// <summary>
		/// The per-piece property block lets all pieces share one material while differing in
		/// clock, seed, heat and opacity; anything already set on props, such as _Dissolve, is sent
		/// with it.
		/// </summary>
		private void Shade(Piece p, float age, float heat, float opacity)
		{
			p.props.SetFloat("_Clock", age);
			p.props.SetFloat("_Seed", p.seed);
			p.props.SetFloat("_Heat", heat);
			p.props.SetFloat("_Opacity", Mathf.Clamp01(opacity));
			p.renderer.SetPropertyBlock(p.props);
		}

		public void AnimStart(Action finished)
		{
			completion = finished;
			var host = GetComponentInParent<Battler>();
			if (host != null)
			{
				transform.position = host.GetDefAnimPos(false);
				// Stored in local space, so every later position is built as groundOffset plus a
				// local offset.
				groundOffset = transform.InverseTransformPoint(host.GetDefAnimPos(true));
			}
			var spriteRenderer = GetComponent<SpriteRenderer>();
			// Requires a SpriteRenderer on this object; its layer must be read before Make and
			// Crack copy it.
			layer = spriteRenderer.sortingLayerID;
			spriteRenderer.enabled = false;

			// Both meshes must exist before any Make call, because Make falls back to quad.
			quad = QuadMesh();
			fireGrid = FireGrid();
			smokeMat = new Material(Shader.Find("Hunter/815FlowSmoke")) { mainTexture = smokeTexture };
			fireMat = new Material(Shader.Find("Hunter/815PaintedFire")) { mainTexture = fireTexture };
			rockMat = new Material(Shader.Find("Hunter/815Rock"));
			lineMat = new Material(Shader.Find("Sprites/Default"));
			flashMat = new Material(Shader.Find("Hunter/815ImpactFlash"));
			flash = Make("Short impact exposure flash", flashMat, 40);
			flash.tr.localPosition = groundOffset + new Vector3(0, .12f);

			// The build order fixes which rng values each group receives.
			BuildPuffs();
			BuildFlames();
			BuildRocks();
			BuildEmbers();
			BuildGround();

			battleCamera = BattleManager.GetInstance()?.battleCamera;
			if (battleCamera != null)
			{
				// The lease is keyed to this effect and the strike's x position; Play later
				// applies positions through it.
				cameraLease = WorldBossNuclearCamera.Acquire(this, battleCamera, transform.position.x);
				ownsCamera = cameraLease != null;
				originalCamera = cameraLease.Original;
				centeredCamera = cameraLease.Centered;
			}
			WorldBossNuclearAudio.Play(sound, 1f);
			// From here on, Play alone drives visibility, motion and completion.
			StartCoroutine(Play());
		}

		// The smoke is a continuing mass, but each puff has its own birth,
		// speed, turbulence and α-tail so adjacent production batches do not
		// dissolve in the same frame.
		private void BuildPuffs()
		{
			// Three rings of 9 billows form a dome: lateral runs -1 to 1, and y gets a bump of
			// sqrt(1 - lateral²). For ring 1 with i = 4 the target is (0, 4.07); for ring 0 with i
			// = 0 it is (-1.7, 3.35). Outer and later rings are born later, up to about .375.
			for (int ring = 0; ring < 3; ring++)
			{
				for (int i = 0; i < 9; i++)
				{
					float lateral = i / 8f * 2 - 1;
					var p = Make("Rolling canopy billow", smokeMat, 34 + ring, null);
					p.kind = 0;
					p.destination = new Vector2(lateral * (1.7f - ring * .16f), (ring == 1 ? 3.82f : ring == 0 ? 3.35f : 3.18f) + Mathf.Sqrt(1 - lateral * lateral) * (ring == 2 ? .12f : .25f));
					p.born = .08f + ring * .065f + Mathf.Abs(lateral) * .12f + R(0, .045f);
					p.size = R(1.28f, 1.72f);
					p.velocity = new Vector3(R(-.08f, .08f), R(.06f, .16f));
					puffs.Add(p);
				}
			}
			// Eleven stem puffs are born every .069 up to .69; velocity.y is their rise speed,
			// capped at a height of 3.2 in SamplePuffs.
			for (int i = 0; i < 11; i++)
			{
				var p = Make("Rising stem smoke", smokeMat, 31 + i % 3, null);
				p.kind = 1;
				p.born = i * .069f;
				p.size = R(.7f, 1.1f);
				p.destination = new Vector2(R(-.3f, .3f), 0);
				p.velocity = new Vector3(R(-.12f, .12f), R(1.8f, 2.6f));
				puffs.Add(p);
			}
			// Twenty-four puffs spread around a unit circle; destination holds a direction. The
			// lower half (sin < 0) sorts at 43, over the column, and the upper half sorts at 28,
			// behind it.
			for (int i = 0; i < 24; i++)
			{
				float angle = i * Mathf.PI * 2 / 24 + R(-.07f, .07f);
				var p = Make("Travelling pressure smoke", smokeMat, Mathf.Sin(angle) < 0 ? 43 : 28, null);
				p.kind = 2;
				p.destination = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
				p.born = .06f + R(0, .075f);
				p.size = R(.65f, .95f);
				puffs.Add(p);
			}
		}

		private void BuildFlames()
		{
			// Seven fire columns on the vertex grid are spaced .145 apart from x = -.435 to .435;
			// destination.y is the height each grows toward.
			for (int i = 0; i < 7; i++)
			{
				var p = Make("Continuously advected fire column", fireMat, 33 + i % 2, fireGrid);
				p.kind = 0;
				p.born = R(0, .06f);
				p.destination = new Vector2((i - 3) * .145f, R(2.65f, 3.65f));
				p.size = R(1.3f, 1.65f);
				flames.Add(p);
			}
			// Eighteen licks use the same front/back sorting split as the smoke ring, 44 below and
			// 29 above.
			for (int i = 0; i < 18; i++)
			{
				float angle = i * Mathf.PI * 2 / 18 + R(-.06f, .06f);
				var p = Make("Outward licking pressure flame", fireMat, Mathf.Sin(angle) < 0 ? 44 : 29, fireGrid);
				p.kind = 1;
				p.destination = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
				p.born = .04f + R(0, .06f);
				p.size = R(.4f, .7f);
				flames.Add(p);
			}
			// Fifteen burst quads are spaced evenly without jitter and all start within .025.
			for (int i = 0; i < 15; i++)
			{
				float angle = i * Mathf.PI * 2 / 15;
				var p = Make("Initial outward fire burst", fireMat, 39, null);
				p.kind = 2;
				p.destination = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
				p.born = R(0, .025f);
				p.size = R(.7f, 1);
				flames.Add(p);
			}
		}

		// Four rounded and mutually unlike geometries avoid a repeating
		// polygonal silhouette.
		private Mesh RockMesh(int seed)
		{
			// A local rng shadows the field, so the rock shape depends only on seed and does not
			// consume the shared sequence.
			var rng = new System.Random(seed);
			// These are the 12 icosahedron vertices, and faces lists its 20 triangles.
			float phi = (1 + Mathf.Sqrt(5)) / 2;
			var points = new List<Vector3> {
				new Vector3(-1, phi, 0), new Vector3(1, phi, 0), new Vector3(-1, -phi, 0), new Vector3(1, -phi, 0),
				new Vector3(0, -1, phi), new Vector3(0, 1, phi), new Vector3(0, -1, -phi), new Vector3(0, 1, -phi),
				new Vector3(phi, 0, -1), new Vector3(phi, 0, 1), new Vector3(-phi, 0, -1), new Vector3(-phi, 0, 1) };
			var faces = new List<int> { 0, 11, 5, 0, 5, 1, 0, 1, 7, 0, 7, 10, 0, 10, 11, 1, 5, 9, 5, 11, 4, 11, 10, 2,
				10, 7, 6, 7, 1, 8, 3, 9, 4, 3, 4, 2, 3, 2, 6, 3, 6, 8, 3, 8, 9, 4, 9, 5, 2, 4, 11, 6, 2, 10, 8, 6, 7, 9, 8, 1 };
			var triangles = new List<int>();
			var middle = new Dictionary<long, int>();
			// Shared edges reuse one midpoint vertex, keyed by the ordered index pair packed into
			// a long. One subdivision gives 80 triangles on 42 points.
			Func<int, int, int> midpoint = (a, b) => {
				long key = ((long)Mathf.Min(a, b) << 32) | (uint)Mathf.Max(a, b);
				if (middle.TryGetValue(key, out int index)) return index;
				index = points.Count;
				points.Add((points[a] + points[b]) * .5f);
				middle[key] = index;
				return index;
			};
			for (int i = 0; i < faces.Count; i += 3)
			{
				int a = faces[i], b = faces[i + 1], c = faces[i + 2], ab = midpoint(a, b), bc = midpoint(b, c), ca = midpoint(c, a);
				triangles.AddRange(new[] { a, ab, ca, b, bc, ab, c, ca, bc, ab, bc, ca });
			}
			// Projects onto a sphere of random radius .4 to .55 per vertex, squashes y by .78 and
			// z by .72, and shears x by y.
			for (int i = 0; i < points.Count; i++)
			{
				float noise = .4f + (float)rng.NextDouble() * .15f;
				Vector3 p = points[i].normalized * noise;
				p.y *= .78f;
				p.z *= .72f;
				p.x += p.y * .12f;
				points[i] = p;
			}
			var vertices = new List<Vector3>();
			var colors = new List<Color>();
			var uvs = new List<Vector2>();
			var cutTriangles = new List<int>();
			// Each triangle gets its own three vertices so RecalculateNormals yields faceted
			// normals, with one dark grey vertex colour per face; this makes 240 vertices.
			for (int i = 0; i < triangles.Count; i += 3)
			{
				int first = vertices.Count;
				float shade = .045f + (float)rng.NextDouble() * .035f;
				for (int face = 0; face < 3; face++)
				{
					vertices.Add(points[triangles[i + face]]);
					colors.Add(new Color(shade, shade * .94f, shade * .98f));
					uvs.Add(face == 0 ? Vector2.zero : face == 1 ? Vector2.right : Vector2.up);
				}
				cutTriangles.AddRange(new[] { first, first + 1, first + 2 });
			}
			var mesh = new Mesh();
			mesh.SetVertices(vertices);
			mesh.SetUVs(0, uvs);
			mesh.SetColors(colors);
			mesh.SetTriangles(cutTriangles, 0);
			mesh.RecalculateNormals();
			mesh.RecalculateBounds();
			ownedMeshes.Add(mesh);
			return mesh;
		}

		private void BuildRocks()
		{
			var meshes = new[] { RockMesh(81), RockMesh(52), RockMesh(37), RockMesh(65) };
			for (int i = 0; i < 26; i++)
			{
				var p = Make("Rotating ballistic basalt", rockMat, 46, meshes[i % 4]);
				// The first 6 rocks are large, the next 12 medium and the last 8 small, and they
				// alternate left and right.
				p.size = i < 6 ? R(.31f, .46f) : i < 18 ? R(.14f, .25f) : R(.07f, .12f);
				p.born = R(.01f, .14f);
				float side = i % 2 == 0 ? -1 : 1;
				p.velocity = new Vector3(side * R(.7f, 3.7f), R(3, 7.2f));
				p.destination = new Vector2(R(-.13f, .13f), R(-.26f, .2f));
				// Rocks landing further back (y > .07) sort at 32, behind the smoke at 34, and the
				// rest at 46.
				p.renderer.sortingOrder = p.destination.y > .07f ? 32 : 46;
				p.spin = new Vector3(R(-260f, 260f), R(-300f, 300f), R(-280f, 280f));
				p.tr.localScale = new Vector3(p.size, p.size * R(.7f, 1.3f), p.size);
				rocks.Add(p);
				// A slight bounce, grit ejection and low sliding make debris
				// belong to the ground rather than merely floating beside it.
				if (i < 8)
				{
					// This is the time a throw at speed v returns to y = 0 under gravity 10.5,
					// from v·t − 5.25t² = 0; v = 5.25 gives 1.0. SampleRocks uses the same
					// formula, so the grit appears where and when the rock lands.
					float landing = 2 * p.velocity.y / 10.5f;
					var grit = Make("Landing grit puff", smokeMat, p.renderer.sortingOrder - 1);
					grit.kind = 3;
					grit.born = p.born + landing;
					grit.size = R(.33f, .52f);
					grit.destination = new Vector2(p.velocity.x * landing + p.destination.x, p.destination.y);
					puffs.Add(grit);
				}
			}
		}

		private void BuildEmbers()
		{
			// Launch angles between .1 and π − .1 send all 64 embers upward, each born within the
			// first .26.
			for (int i = 0; i < 64; i++)
			{
				var p = Make("Flying ember streak", fireMat, 47);
				p.born = R(0, .26f);
				float angle = R(.1f, Mathf.PI - .1f);
				p.velocity = new Vector3(Mathf.Cos(angle) * R(1, 5), Mathf.Sin(angle) * R(1, 5.3f));
				p.size = R(.018f, .035f);
				embers.Add(p);
			}
		}

		private void BuildGround()
		{
			for (int i = 0; i < 11; i++)
			{
				// Eleven cracks radiate at jittered angles with reach 1.8 to 3.1; y is scaled by
				// .19 so they lie on a flattened ground ellipse.
				float angle = i * Mathf.PI * 2 / 11 + R(-.15f, .15f), reach = R(1.8f, 3.1f);
				var points = new Vector3[7];
				for (int node = 0; node < points.Length; node++)
				{
					// Node 0 sits at the centre and the radius grows linearly to reach at node 6,
					// with a small angle wobble.
					float r = reach * node / 6, a = angle + (node == 0 ? 0 : R(-.12f, .12f));
					points[node] = groundOffset + new Vector3(Mathf.Cos(a) * r, Mathf.Sin(a) * r * .19f, -.05f);
				}
				Crack(points, R(.025f, .045f));
				// Two branches leave from nodes 2 and 4; at width .016 they stay under the glow
				// threshold in Crack.
				for (int branch = 0; branch < 2; branch++)
				{
					int node = 2 + branch * 2;
					Vector3 origin = points[node];
					float ba = angle + (branch == 0 ? .55f : -.6f), length = R(.4f, .8f);
					Crack(new[] { origin,
						origin + new Vector3(Mathf.Cos(ba) * length * .45f, Mathf.Sin(ba) * length * .45f * .19f),
						origin + new Vector3(Mathf.Cos(ba) * length, Mathf.Sin(ba) * length * .19f) }, .016f);
				}
			}
		}

		/// <summary>
		/// Builds a hidden local-space line that tapers to .004. Main cracks (.025 to .045) always
		/// get a glow copy, so the fissures list ends with 44 lines.
		/// </summary>
		private void Crack(Vector3[] positions, float width)
		{
			var go = new GameObject("Cooling molten ground fissure", typeof(LineRenderer));
			go.transform.SetParent(transform, false);
			var line = go.GetComponent<LineRenderer>();
			line.sharedMaterial = lineMat;
			line.useWorldSpace = false;
			line.positionCount = positions.Length;
			line.SetPositions(positions);
			line.startWidth = width;
			line.endWidth = .004f;
			line.numCornerVertices = 2;
			line.numCapVertices = 2;
			line.sortingLayerID = layer;
			line.sortingOrder = 24;
			line.enabled = false;
			fissures.Add(line);
			if (width > .02f)
			{
				// A broader, near-invisible fringe gives the fissure depth
				// around its crack-shaped core.
				var glow = UnityEngine.Object.Instantiate(go, transform, false).GetComponent<LineRenderer>();
				glow.name = "Faint fissure ember fringe";
				glow.startWidth = width * 3;
				glow.endWidth = .009f;
				glow.sortingOrder = 23;
				fissures.Add(glow);
			}
		}

		/// <summary>
		/// Each piece's state is computed from t and its stored constants alone, so any t can be
		/// sampled directly; a piece shows only while 0 ≤ age &lt; duration.
		/// </summary>
		private void SamplePuffs(float t)
		{
			foreach (var p in puffs)
			{
				float age = t - p.born;
				float duration = p.kind == 2 ? 1.8f : p.kind == 3 ? .52f : 3.18f;
				bool visible = age >= 0 && age < duration;
				p.renderer.enabled = visible;
				if (!visible) continue;
				float dissolve, heat, opacity;
				Vector3 position;
				float size;
				if (p.kind == 0)
				{
					// Canopy puffs rise from .15 toward their target; at age .2, Ease(.7) ≈ .50,
					// so a puff is halfway there.
					float spread = Ease(age * 3.5f);
					float rise = age * 2.3f + p.seed;
					position = new Vector3(p.destination.x * spread * (1 + age * .085f) + Mathf.Sin(rise) * .17f,
						Mathf.Lerp(.15f, p.destination.y, spread) + Mathf.Cos(rise) * .14f + age * .14f + age * age * .035f);
					size = p.size * (.16f + .84f * Ease(age * 4.5f)) * (1 + age * .06f);
					heat = Tail(age, 1, 2.7f);
					opacity = Birth(age, .1f) * Tail(age, 2.35f, 3.18f) * .99f;
				}
				else if (p.kind == 1)
				{
					float vertical = Mathf.Min(age * p.velocity.y, 3.2f);
					position = new Vector3(p.destination.x + Mathf.Sin(age * 2.2f + p.seed) * (.1f + age * .025f), .18f + vertical);
					size = p.size * (.3f + Ease(age * 3) * .85f);
					heat = Tail(age, .6f, 2.1f);
					opacity = Birth(age, .08f) * Tail(age, 1.65f, 2.75f) * .9f;
				}
				else if (p.kind == 2)
				{
					// The ring radius grows from .2 toward 3.65, and seed % 1 varies its rate per
					// puff.
					float radius = .2f + 3.45f * Ease(age * (2 + p.seed % 1 * .65f));
					position = new Vector3(p.destination.x * radius, p.destination.y * radius * .19f + .08f + age * .12f);
					size = p.size * (.25f + Ease(age * 4) * 1.1f);
					heat = Tail(age, .15f, 1.1f);
					opacity = Birth(age, .11f) * Tail(age, .65f + p.seed % 1 * .2f, 1.8f) * .84f;
				}
				else
				{
					position = new Vector3(p.destination.x + age * .18f, p.destination.y + age * .18f + .04f);
					size = p.size * (.5f + Ease(age * 7) * .8f);
					heat = .12f;
					opacity = Birth(age, .035f) * Tail(age, .12f, .52f) * .4f;
				}
				// Dissolve ramps from 0 to 1 over each kind's late life; it reaches the shader
				// through Shade below.
				dissolve = p.kind == 0 ? Mathf.SmoothStep(0, 1, Mathf.InverseLerp(1.65f + p.seed % 1 * .35f, 3.12f, age))
					: p.kind == 1 ? Mathf.InverseLerp(1.6f, 2.75f, age)
					: p.kind == 2 ? Mathf.InverseLerp(.85f, 1.8f, age) : Mathf.InverseLerp(.2f, .52f, age);
				p.props.SetFloat("_Dissolve", dissolve);
				p.tr.localPosition = groundOffset + position;
				// The width and height breathe independently by ±7%.
				p.tr.localScale = new Vector3(size * (1 + .07f * Mathf.Sin(age * 2 + p.seed)), size * (1 + .07f * Mathf.Cos(age * 2.4f + p.seed)), 1);
				p.tr.localRotation = Quaternion.Euler(0, 0, Mathf.Sin(age * .8f + p.seed) * (p.kind == 2 ? 11 : 8));
				Shade(p, age, heat, opacity);
			}
		}

		private void SampleFlames(float t)
		{
			foreach (var p in flames)
			{
				float age = t - p.born;
				float duration = p.kind == 0 ? 2.5f : p.kind == 1 ? 1.45f : .34f;
				bool visible = age >= 0 && age < duration;
				p.renderer.enabled = visible;
				if (!visible) continue;
				float length, width, heat, opacity;
				Vector3 position;
				float rotation;
				if (p.kind == 0)
				{
					float tailFade = Birth(age, .13f) * Tail(age, 1.2f, 2.5f);
					// Scaling both length and width by tailFade shrinks a column as it fades.
					// Placing it at length × .48 keeps the centred quad's base at about ground
					// level.
					length = p.destination.y * (.13f + .87f * Ease(age * 4.2f)) * tailFade;
					width = p.size * (.87f + .09f * Mathf.Sin(age * 3.3f + p.seed) + .04f * Mathf.Sin(age * 5.1f + p.seed * .7f)) * tailFade;
					position = new Vector3(p.destination.x + Mathf.Sin(age * 2.2f + p.seed) * .13f, length * .48f);
					rotation = Mathf.Sin(age * 1.8f + p.seed) * 8;
					opacity = Birth(age, .06f) * Tail(age, 1.5f, 2.5f) * .95f;
					heat = Tail(age, .6f, 1.6f);
				}
				else if (p.kind == 1)
				{
					float spread = .15f + 3.5f * Ease(age * 2.7f);
					float flare = Birth(age, .08f) * Tail(age, .35f, 1.45f);
					length = p.size * (.65f + .35f * Mathf.Sin(age * 10f + p.seed)) * flare;
					width = p.size * .55f * flare;
					position = new Vector3(p.destination.x * spread, p.destination.y * spread * .19f + length * .28f);
					// Tilts each lick up to 30° toward its outward side.
					rotation = -p.destination.x * 30;
					opacity = flare * .95f;
					heat = Tail(age, .1f, .8f);
				}
				else
				{
					// phase runs 0 to 1 over the .34 life; the radius grows .12 to 1.27, and the
					// length shrinks 1.35 to .65 of size while the width shrinks to 0.
					float phase = age / .34f;
					float radius = .12f + phase * 1.15f;
					length = p.size * (1.35f - phase * .7f);
					width = p.size * .7f * (1 - phase);
					position = new Vector3(p.destination.x * radius, p.destination.y * radius * .48f + .1f);
					// Points the quad's up axis along its outward direction, with y squashed by
					// .55.
					rotation = Mathf.Atan2(p.destination.y * .55f, p.destination.x) * Mathf.Rad2Deg - 90;
					opacity = Tail(age, .1f, .34f);
					heat = 1;
				}
				p.tr.localPosition = groundOffset + position;
				// Since seed is uniform over 0 to 100, about half of the pieces are mirrored
				// horizontally.
				p.tr.localScale = new Vector3(width * (p.seed % 2 > 1 ? -1 : 1), length, 1);
				p.tr.localRotation = Quaternion.Euler(0, 0, rotation);
				Shade(p, age, heat, opacity);
			}
		}

		private void SampleRocks(float t)
		{
			foreach (var p in rocks)
			{
				float age = t - p.born;
				bool visible = age >= 0 && age < 3;
				p.renderer.enabled = visible;
				if (!visible) continue;
				float landing = 2 * p.velocity.y / 10.5f;
				float settle = Mathf.Min(age, landing);
				float x = p.velocity.x * settle;
				// The rock follows a parabola under gravity 10.5, clamped at the ground.
				float y = Mathf.Max(0, p.velocity.y * settle - 10.5f * settle * settle * .5f);
				float slide = age - landing;
				// After landing the rock slides 12% of its horizontal speed for up to .35s. It
				// makes one half-sine hop in the first .28s, .14 high for small rocks and falling
				// to .055 at size .46.
				if (slide > 0)
				{
					x += p.velocity.x * .12f * Mathf.Min(slide, .35f);
					if (slide < .28f) y = Mathf.Lerp(.14f, .055f, Mathf.InverseLerp(.08f, .46f, p.size)) * Mathf.Sin(slide / .28f * Mathf.PI);
				}
				p.tr.localPosition = groundOffset + new Vector3(x + p.destination.x, y + p.destination.y + .07f, -.2f);
				// The spin runs at full rate in flight, then at 30% for up to .3s after landing,
				// then stops.
				p.tr.localRotation = Quaternion.Euler(p.spin * (settle + Mathf.Min(Mathf.Max(0, slide), .3f) * .3f) + new Vector3(p.seed, 0, 0));
				Shade(p, age, Tail(age, .1f, 1.5f), Tail(age, 1.7f, 2.8f));
			}
		}

		private void SampleEmbers(float t)
		{
			foreach (var p in embers)
			{
				float age = t - p.born;
				// Each ember lives between 1.3 and 2.1.
				float duration = 1.3f + p.seed % 1 * .8f;
				bool visible = age >= 0 && age < duration;
				p.renderer.enabled = visible;
				if (!visible) continue;
				// Horizontal travel approaches velocity / 1.4, and gravity adds a drop of
				// .65·age².
				float spread = Ease(age * 1.4f) / 1.4f;
				Vector3 position = p.velocity * spread + Vector3.down * (age * age * .65f);
				p.tr.localPosition = groundOffset + position;
				// This is the exact derivative of position, so each streak aligns with its motion
				// and stretches as it moves faster.
				Vector3 heading = p.velocity * Mathf.Exp(-age * 1.4f) + Vector3.down * age * 1.3f;
				p.tr.localRotation = Quaternion.Euler(0, 0, Mathf.Atan2(heading.y, heading.x) * Mathf.Rad2Deg - 90);
				p.tr.localScale = new Vector3(p.size, p.size * (3 + heading.magnitude * .8f), 1);
				Shade(p, age, .7f, Tail(age, .1f, duration));
			}
		}

		private void SampleGround(float t)
		{
			// Fissures fade in over .07 and fade out from .85 to 3.1; the pulse dies away as e^-t.
			float visibility = Birth(t, .07f) * Tail(t, .85f, 3.1f);
			float thermalPulse = .94f + .06f * Mathf.Sin(t * 7) * Mathf.Exp(-t);
			for (int i = 0; i < fissures.Count; i++)
			{
				var line = fissures[i];
				line.enabled = visibility > .001f;
				// Fringes, recognised by their order of 23, get 16% of the core's alpha.
				float width = line.sortingOrder == 23 ? .16f : 1;
				float minimum = Tail(t, .12f, .48f);
				line.startColor = new Color(1, Mathf.Lerp(.085f, .4f, minimum) * thermalPulse,
					Mathf.Lerp(.008f, .11f, minimum), visibility * width);
				line.endColor = new Color(.5f, .008f, .002f, visibility * .2f * width);
			}
		}

		private IEnumerator Play()
		{
			float duration = 3.55f;
			// Max(1, …) lets a faster presentation speed shorten the effect, while a lower one
			// never stretches it.
			for (float elapsed = 0; elapsed < duration; elapsed += Time.deltaTime * PlaybackRate * Mathf.Max(1, BattleFxReplay.PresentationSpeed))
			{
				// Hold the camera at its original position for the first moment,
				// so the camera choreography never precedes the strike.
				if (elapsed < .18f)
				{
					if (ownsCamera) cameraLease.Apply(originalCamera);
					yield return null;
					continue;
				}
				// t counts from the strike, so everything sampled below sees a clock that starts
				// at 0.
				float t = elapsed - .18f;
				float flashLife = .14f;
				// The flash is visible for the first .14 of t while growing from 2×1.
				flash.renderer.enabled = t < flashLife;
				flash.tr.localScale = new Vector3(2 + t * 12, 1 + t * 6, 1);
				flash.props.SetFloat("_Clock", t);
				flash.renderer.SetPropertyBlock(flash.props);
				SamplePuffs(t);
				SampleFlames(t);
				SampleRocks(t);
				SampleEmbers(t);
				SampleGround(t);
				if (ownsCamera)
				{
					// The shake decays as e^-5t; at t = .5 the level is about .009.
					float shakeLevel = .11f * Mathf.Exp(-t * 5);
					cameraLease.Apply(originalCamera + new Vector3(Mathf.Sin(t * 99) * shakeLevel, Mathf.Cos(t * 83) * shakeLevel * .65f));
				}
				yield return null;
			}
			// Hides everything so the last sampled frame does not linger after the clock ends.
			flash.renderer.enabled = false;
			foreach (var group in new[] { puffs, flames, rocks, embers }) foreach (var p in group) p.renderer.enabled = false;
			foreach (var line in fissures) line.enabled = false;
			cameraLease?.Dispose();
			cameraLease = null;
			ownsCamera = false;
			Finish();
		}

		private void Finish()
		{
			// The completed flag makes Finish run once. Clearing completion before invoking keeps
			// a re-entrant call from firing the callback twice.
			if (completed) return;
			completed = true;
			cameraLease?.Dispose();
			cameraLease = null;
			ownsCamera = false;
			var callback = completion;
			completion = null;
			callback?.Invoke();
		}

		/// <summary>
		/// Finish runs here so the callback still fires when the object is destroyed mid-play;
		/// after a normal end, Finish does nothing.
		/// </summary>
		private void OnDestroy()
		{
			cameraLease?.Dispose();
			cameraLease = null;
			ownsCamera = false;
			foreach (var mesh in ownedMeshes) if (mesh != null) Destroy(mesh);
			foreach (var material in new[] { smokeMat, fireMat, rockMat, lineMat, flashMat })
				if (material != null) Destroy(material);
			Finish();
		}

		/// <summary>
		/// Holds one animated element. Groups read the fields differently: destination is a target
		/// point for canopy puffs and columns, but a unit direction for rings, licks and bursts.
		/// </summary>
		private sealed class Piece
		{
			public Transform tr;
			public MeshRenderer renderer;
			public Vector3 velocity, spin;
			public float born, size, seed;
			public int kind;
			public Vector2 destination;
			public MaterialPropertyBlock props = new MaterialPropertyBlock();
		}
	}
}
