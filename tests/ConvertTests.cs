/*
 * Runs the converter through ProgramRun and checks its results from outside. The first test
 * converts the quad model and opens the zf3d archive to check the sections of main.xml, the mesh
 * node's attributes, the vertex file's size, the diffuse color and its PNG map. The second leaves
 * out a mandatory option and expects the help text and an empty output folder.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using Xunit;

public class ConvertTests
{
	[Fact]
	public void CommandLineConvertsTexturedMeshToZf3d()
	{
		ProgramRun run = new ProgramRun();
		string outDir = run.HomePath("out");
		run.Convert(null, "quad.fbx");

		Assert.Equal(0, run.ExitCode);
		// Without -verbose the import's success line is not printed; ExportTests checks that
		// -verbose brings it.
		Assert.DoesNotContain("Import successfully finished.", run.Output);
		Assert.False(Directory.Exists(Path.Combine(outDir, ".tempDir")));
		using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(outDir, "quad.zf3d")))
		{
			XElement f3d = XDocument.Load(zip.GetEntry("main.xml").Open()).Root;
			Assert.Equal("f3d", f3d.Name.LocalName);
			// Sorted, so the order of the sections in main.xml does not matter.
			Assert.Equal(new[] { "maps", "materials", "nodes", "surfaces" }, f3d.Elements().Select(e => e.Name.LocalName).OrderBy(n => n));
			XElement mesh = f3d.Descendants("node").Single(n => (string)n.Attribute("type") == "mesh");
			Assert.Equal("Plane", (string)mesh.Attribute("name"));
			Assert.Equal("0,", (string)mesh.Attribute("surfaces"));
			Assert.Equal("0,", (string)mesh.Attribute("materials"));
			Assert.Equal("0,0,0", (string)mesh.Attribute("min"));
			Assert.Equal("1,0,1", (string)mesh.Attribute("max"));
			Assert.Equal("1,0,0,0,1,0,0,0,1,1,2,3", (string)mesh.Attribute("transform"));

			XElement surface = f3d.Element("surfaces").Element("surface");
			int sizePerVertex = (int)surface.Attribute("sizePerVertex");
			Assert.Equal(8, sizePerVertex);
			// the quad is two triangles of three vertices of float values
			Assert.Equal(2 * 3 * sizePerVertex * 4, zip.GetEntry(surface.Attribute("source").Value + ".vertex").Length);
			XElement map = f3d.Element("maps").Element("map");
			XElement diffuse = f3d.Element("materials").Element("material").Element("diffuse");
			Assert.Equal("204,51,25.5", (string)diffuse.Attribute("color"));
			Assert.Equal((string)map.Attribute("id"), (string)diffuse.Attribute("map"));
			Assert.NotNull(zip.GetEntry((string)map.Attribute("source")));
			Assert.StartsWith("\u0089PNG", new StreamReader(zip.GetEntry("0.png").Open(), System.Text.Encoding.Latin1).ReadToEnd());
		}
	}

	[Fact]
	public void MissingMandatoryOptionPrintsHelpAndWritesNothing()
	{
		ProgramRun run = new ProgramRun();
		string outDir = run.HomePath("out");
		Directory.CreateDirectory(outDir);
		// No -outFileName is given, the option whose help line is expected below.
		run.Start("-unregister -- remove license", "-textureDir", ProgramRun.Data, "-fbxFileName", Path.Combine(ProgramRun.Data, "quad.fbx"), "-outDirectory", outDir);

		Assert.Contains("Wrong input parameters.", run.Output);
		Assert.Contains("-outFileName -- name of output file", run.Output);
		Assert.DoesNotContain("continue export", run.Output);
		Assert.Empty(Directory.GetFileSystemEntries(outDir));
	}
}
