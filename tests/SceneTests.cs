// The program's scene in this process, frames stepped one by one.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Shares the static Player, Input and Application state with the other Player tests, so they run
/// one at a time.
/// </summary>
[Collection("Player")]
public class SceneTests
{
	/// <summary>
	/// Gives up silently after 1000 frames; the asserts that follow catch a timeout.
	/// </summary>
	private static void StepUntil(Func<bool> done)
	{
		for (int frame = 0; frame < 1000 && !done(); frame++)
		{
			Player.Step();
		}
	}

	[Fact]
	public void FormConvertsAndStaysUp()
	{
		Player.Reset();
		ConvertUI form = Program.CreateScene();
		string outDir = Directory.CreateTempSubdirectory("zf3d-").FullName;
		form.fbxDir.text = ProgramRun.Data;
		form.texDir.text = ProgramRun.Data;
		form.fbxFile.text = "quad.fbx";
		form.outDir.text = outDir;
		form.outFileName.text = "form.zf3d";
		Player.Step();
		form.onCreateClick();
		// The status stays empty until the conversion reports.
		StepUntil(() => form.controller.UI.status.text != string.Empty);

		Assert.Equal("Conversion finished.", form.controller.UI.status.text);
		// After converting, the form keeps running and does not quit.
		Assert.False(Application.quit);
		using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(outDir, "form.zf3d")))
		{
			// The .zf3d is a zip whose main.xml lists the nodes; the first node is the mesh, named
			// after the file.
			XElement[] nodes = XDocument.Load(zip.GetEntry("main.xml").Open()).Root.Element("nodes").Elements("node").ToArray();
			Assert.Equal("quad", (string)nodes[0].Attribute("name"));
			// the file brings no camera, so the main camera's node is written with its transform
			Assert.Equal("1,0,0,0,1,0,0,0,1,0,0,0", (string)nodes[1].Attribute("transform"));
		}
	}

	[Fact]
	public void ViewerCameraFollowsTheInputDevice()
	{
		Player.Reset();
		Program.CreateScene();
		Transform camera = Camera.main.transform;
		try
		{
			// After a second of game time, the camera still stands at the origin looking along +z.
			StepUntil(() => Time.time > 1);
			Assert.True(camera.position.x == 0 && camera.position.y == 0 && camera.position.z == 0 && camera.forward.z == 1);

			// Holding mouse button 1 with Vertical at 1 locks the cursor and moves the camera
			// forward along z without drift in x.
			Input.mouseButtons.Add(1);
			Input.axes["Vertical"] = 1;
			Player.Step();
			Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
			for (int frame = 0; frame < 50; frame++)
			{
				Player.Step();
			}
			float plain = camera.position.z;
			Assert.True(plain > 0 && Math.Abs(camera.position.x) < 1e-4);

			// With left shift held, the next 50 frames cover more than twice the distance of the
			// first 50.
			Input.keys.Add(KeyCode.LeftShift);
			for (int frame = 0; frame < 50; frame++)
			{
				Player.Step();
			}
			Assert.True(camera.position.z - plain > 2 * plain);

			Input.axes.Clear();
			Input.keys.Clear();
			// Q with Mouse X at 1 lifts the camera above 0.5 and turns it toward +x.
			Input.keys.Add(KeyCode.Q);
			Input.axes["Mouse X"] = 1;
			StepUntil(() => camera.position.y > 0.5f);
			Assert.True(camera.forward.x > 0);

			Input.keys.Clear();
			Input.axes.Clear();
			Input.mouseButtons.Clear();
			// Once all input is released and 20 seconds of game time have passed, one scroll up
			// moves the camera back along z within two frames.
			StepUntil(() => Time.time > 20);
			float z = camera.position.z;
			Input.mouseScrollDelta = new Vector2(0, 1);
			Player.Step();
			Player.Step();
			Assert.True(camera.position.z < z);
		}
		finally
		{
			// Input is static, so it is cleared even on failure so that the next test in the
			// collection starts without held keys.
			Input.mouseButtons.Clear();
			Input.keys.Clear();
			Input.axes.Clear();
			Input.mouseScrollDelta = new Vector2(0, 0);
		}
	}
}
