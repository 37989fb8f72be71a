/*
 * Checks UserLocalData, the locally kept packs and animations, and what goes with it. Serializator
 * writes the data encrypted, reads it back, and refuses any other type. MergeDataPacks and the
 * UpdateAnimation methods replace entries by id and keep local counters. The tests also cover the
 * unsent render count of LocalPack and the rule behind Anim.IsLocalAnim.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using UnityEngine;
using Xunit;

[Collection("Player")]
public class LocalDataTests
{
	/// <summary>
	/// A serializable subclass, so it can be written, but of another type, so DeserializeLocalData
	/// refuses it with SerializationException.
	/// </summary>
	[System.Serializable]
	private class ForeignData : UserLocalData
	{
	}

	/// <summary>
	/// The three bundle URLs become url + "/anim", "/ui" and "/settings", and version numbers the
	/// bundle versions, so a test can tell which call last set each; Animation("1", 3, "/go") gives
	/// AnimBundleUrl "/go/anim".
	/// </summary>
	private static Anim Animation(string id, int version, string url)
	{
		return new Anim(id, version, "Anim " + version, url + "/anim", "a" + version, url + "/ui", "u" + version, url + "/settings", "s" + version);
	}

	[Fact]
	public void SavedLocalDataIsEncryptedAndReadBack()
	{
		UserLocalData data = new UserLocalData("7", new List<Pack> { new Pack("1", 1, "Starter", 2, new List<Anim> { Animation("1", 1, "/b") }) });
		data.LocalAnimations.Add(Animation("2", 3, "/c"));
		// After this call pack 1 holds RendersNotSended 1, which the read back below shows is
		// saved with the data.
		data.PackDecrementNotSended(1);
		string path = Path.Combine(Directory.CreateTempSubdirectory("zf3d-").FullName, "local.data");

		Serializator.SerializeLocalData(data, path);
		// The pack name is absent from the file text, so the data is not stored as plain text.
		Assert.DoesNotContain("Starter", File.ReadAllText(path));
		UserLocalData read = Serializator.DeserializeLocalData(path);

		Assert.Equal("7", read.UserId);
		Assert.Equal("Starter", read.GetLocalPack(1).Pack.Name);
		Assert.Equal(1, read.GetLocalPack(1).RendersNotSended);
		Assert.Equal("/b/ui", read.GetLocalPack(1).Pack.Animations[0].UIBundleUrl);
		Assert.Equal(3, read.GetLocalAnimation("2").Version);
	}

	[Fact]
	public void LoadRefusesForeignType()
	{
		string path = Path.Combine(Directory.CreateTempSubdirectory("zf3d-").FullName, "local.data");
		Serializator.SerializeLocalData(new ForeignData(), path);

		Assert.Throws<SerializationException>(() => Serializator.DeserializeLocalData(path));
	}

	[Fact]
	public void MergePacksUpdatesKnownAndAddsNew()
	{
		UserLocalData data = new UserLocalData("7", new List<Pack> { new Pack("1", 1, "Old", 5, new List<Anim>()) });
		// Pack 1 goes into the merge with an unsent count of 1.
		data.GetLocalPack(1).IncrementNotSendedRenders();

		// Pack 1 comes back with a new name, RendersLeft 4 and one animation; pack 2 is new.
		data.MergeDataPacks(new List<Pack> { new Pack("1", 1, "New", 4, new List<Anim> { Animation("1", 1, "/b") }), new Pack("2", 2, "Second", 9, new List<Anim>()) });

		Assert.Equal(2, data.LocalPacks.Count);
		Assert.Equal("New", data.GetLocalPack(1).Pack.Name);
		Assert.Equal(4, data.GetLocalPack(1).Pack.RendersLeft);
		Assert.Single(data.GetLocalPack(1).Pack.Animations);
		// The unsent count is kept on LocalPack, not on Pack, so it survives the merge.
		Assert.Equal(1, data.GetLocalPack(1).RendersNotSended);
		Assert.Equal(9, data.GetLocalPack(2).Pack.RendersLeft);
	}

	[Fact]
	public void AnimationUpdatesTouchOnlyTheirBundle()
	{
		UserLocalData data = new UserLocalData();
		// Two updates of id "1" keep one entry, the later one.
		data.UpdateAnimation(Animation("1", 1, "/old"));
		data.UpdateAnimation(Animation("1", 2, "/new"));
		Assert.Single(data.LocalAnimations);
		Assert.Equal("/new/settings", data.GetLocalAnimation("1").SettingsBundleUrl);

		// Each bundle update changes only its own URL, while the version follows the last call,
		// here 5.
		data.UpdateAnimationGOBundle(Animation("1", 3, "/go"));
		data.UpdateAnimationUIBundle(Animation("1", 4, "/ui"));
		data.UpdateAnimationSettingsBundle(Animation("1", 5, "/set"));
		Anim anim = data.GetLocalAnimation("1");
		Assert.Equal(new[] { "/go/anim", "/ui/ui", "/set/settings" }, new[] { anim.AnimBundleUrl, anim.UIBundleUrl, anim.SettingsBundleUrl });
		Assert.Equal(5, anim.Version);

		// For an unknown id a bundle update adds the animation, with the other two URLs empty and
		// their versions "0".
		data.UpdateAnimationUIBundle(Animation("2", 1, "/only"));
		Anim added = data.GetLocalAnimation("2");
		Assert.Equal(new[] { string.Empty, "/only/ui", string.Empty }, new[] { added.AnimBundleUrl, added.UIBundleUrl, added.SettingsBundleUrl });
		Assert.Equal(new[] { "0", "0" }, new[] { added.AnimBundleVersion, added.SettingsBundleVersion });
		Assert.True(data.LocalContainsAnim("2"));
		Assert.False(data.LocalContainsAnim("3"));
	}

	[Fact]
	public void LocalPackUnsentCountStopsAtZero()
	{
		// One increment and two decrements take the count 1 then 0, and it stays at 0.
		LocalPack pack = new LocalPack(new Pack());
		pack.IncrementNotSendedRenders();
		pack.DecrementNotSendedRenders();
		pack.DecrementNotSendedRenders();

		Assert.Equal(0, pack.RendersNotSended);
	}

	[Fact]
	public void LocalAnimNeedsObjectsAndNoBundleUrls()
	{
		GameObject animation = new GameObject("Anim");
		GameObject ui = new GameObject("UI");
		// IsLocalAnim holds only with both the animation and UI objects and no bundle URL; a null
		// UI or a set AnimBundleUrl makes it false.
		Assert.True(new Anim("1", 1, "Local", animation, ui, new TextAsset()).IsLocalAnim());
		Assert.False(new Anim("1", 1, "Local", animation, null, new TextAsset()).IsLocalAnim());
		Anim downloaded = new Anim("1", 1, "Local", animation, ui, new TextAsset()) { AnimBundleUrl = "/b/anim" };
		Assert.False(downloaded.IsLocalAnim());
	}
}
