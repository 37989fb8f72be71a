/*
 * Runs the converter through ProgramRun and checks what it prints and writes. One test expects
 * -verbose to report the import, another expects a missing model to fail the import and leave the
 * output folder empty, and the third opens scene.zf3d to check that the file's camera, lights and
 * animations reach main.xml and the archive.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using Xunit;

public class ExportTests
{
	[Fact]
	public void VerboseShowsImportResults()
	{
		ProgramRun run = new ProgramRun();
		run.Convert(null, "quad.fbx", "-verbose");

		Assert.Contains("Import successfully finished.", run.Output);
		Assert.Contains("imported object quad", run.Output);
		Assert.True(File.Exists(run.HomePath("out/quad.zf3d")));
	}

	[Fact]
	public void MissingFbxFailsTheImportAndWritesNothing()
	{
		ProgramRun run = new ProgramRun();
		run.Convert("Import failed", "missing.fbx");

		Assert.Contains("Conversion finished.", run.Output);
		Assert.Contains("Import failed: Error", run.Output);
		// The output folder must be left entirely empty, with no temporary folder either.
		Assert.Empty(Directory.GetFileSystemEntries(run.HomePath("out")));
	}

	[Fact]
	public void CameraLightAndAnimationAreExported()
	{
		ProgramRun run = new ProgramRun();
		run.Convert(null, "scene.fbx");

		using (ZipArchive zip = ZipFile.OpenRead(run.HomePath("out/scene.zf3d")))
		{
			XElement f3d = XDocument.Load(zip.GetEntry("main.xml").Open()).Root;
			// Descendants lists nested nodes too, in document order, so nodes[0] is the first,
			// outermost node, whose animation is checked below.
			XElement[] nodes = f3d.Element("nodes").Descendants("node").ToArray();
			XElement camera = nodes.Single(n => (string)n.Attribute("name") == "Cam");
			Assert.Equal("camera", (string)camera.Attribute("type"));
			Assert.Equal("camera", (string)camera.Attribute("class"));
			Assert.Equal("true", (string)camera.Attribute("active"));
			// the file's own camera values, not the main camera's 60, 0.3 and 1000
			Assert.Equal(new[] { "45", "2", "500" }, new[] { "fov", "nearclip", "farclip" }.Select(a => (string)camera.Attribute(a)));
			Assert.EndsWith(",0,0,10", (string)camera.Attribute("transform"));
			XElement light = nodes.Single(n => (string)n.Attribute("name") == "Lamp");
			Assert.Equal("light", (string)light.Attribute("type"));
			Assert.Equal("point", (string)light.Attribute("class"));
			Assert.Equal("255,255,255", (string)light.Attribute("color"));
			Assert.Equal("directional", (string)nodes.Single(n => (string)n.Attribute("name") == "Sun").Attribute("class"));
			// the main camera is not written when the file brings a camera
			Assert.Single(f3d.Element("nodes").Elements("node"));

			// the root's animation makes every node under it animated; the root's file holds 101 frames of 3x4 floats
			XElement[] animations = f3d.Element("animations").Elements("animation").ToArray();
			// One animation element for each node, nested ones included.
			Assert.Equal(nodes.Length, animations.Length);
			Assert.All(animations, a => Assert.NotNull(zip.GetEntry((string)a.Attribute("source") + ".animation")));
			XElement root = animations.Single(a => (string)a.Attribute("id") == (string)nodes[0].Attribute("animation"));
			// 101 frames x 12 floats x 4 bytes = 4848 bytes.
			Assert.Equal(101 * 12 * 4, zip.GetEntry((string)root.Attribute("source") + ".animation").Length);
		}
	}
}
