// The packs/users client as a Unity caller uses it: components on a GameObject, frames stepped.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using API;
using UnityEngine;
using Xunit;

/// <summary>
/// Tests in one xUnit collection run one at a time, which matters because the scene, the coroutines
/// and WWW_BASE_URL are process-wide and each test resets them.
/// </summary>
[Collection("Player")]
public class ApiTests : IClassFixture<ApiServerFixture>
{
	private readonly GameObject mClient;

	/// <summary>
	/// Kept so Unanswered can restore the fixture's address after pointing requests elsewhere.
	/// </summary>
	private readonly string mBaseUrl;

	public ApiTests(ApiServerFixture server)
	{
		mBaseUrl = server.BaseUrl;
		Environment.SetEnvironmentVariable("WWW_BASE_URL", server.BaseUrl);
		// Reset comes before the GameObject is built, since the constructor adds it to the scene
		// list that Reset clears.
		Player.Reset();
		mClient = new GameObject("Client");
	}

	// Requests sent meanwhile go to a port where nothing answers.
	private T Unanswered<T>(Func<T> requests)
	{
		// The port comes from ProgramRun.FreePort; the fixture's address is put back in the
		// finally block even if the requests throw.
		Environment.SetEnvironmentVariable("WWW_BASE_URL", "http://127.0.0.1:" + ProgramRun.FreePort());
		try
		{
			return requests();
		}
		finally
		{
			Environment.SetEnvironmentVariable("WWW_BASE_URL", mBaseUrl);
		}
	}

	private static void StepUntil(Func<bool> done)
	{
		// Gives up after 2000 frames, about ten seconds of 5 ms sleeps plus step time, without
		// failing; the sleep lets HTTP tasks finish between frames, as a coroutine waiting on a
		// WWW resumes only once its task is complete.
		for (int frame = 0; frame < 2000 && !done(); frame++)
		{
			Player.Step();
			Thread.Sleep(5);
		}
	}

	private static T Wait<T>(Action<Action<T>> request) where T : class
	{
		// Stays null if no callback comes within StepUntil's frame limit, and that null is
		// returned.
		T answer = null;
		request(a => answer = a);
		StepUntil(() => answer != null);
		return answer;
	}

	private string SignIn()
	{
		// Adds a new UserRequests component on each call; UserUpdateShowAndLogout then finds it
		// with GetComponent.
		return Wait<UserData>(done => mClient.AddComponent<UserRequests>().Authenticate(false, "demo", "demo-password", data => done(data))).UserInfo.data.attributes.auth_token;
	}

	[Fact]
	public void SignInWithRightAndWrongPassword()
	{
		UserRequests requests = mClient.AddComponent<UserRequests>();
		UserData user = Wait<UserData>(done => requests.Authenticate(false, "demo", "demo-password", data => done(data)));
		Assert.Equal("Ok", user.Status);
		Assert.Equal("demo", user.UserInfo.data.attributes.login);
		Assert.False(string.IsNullOrEmpty(user.UserInfo.data.attributes.auth_token));

		UserData refused = Wait<UserData>(done => requests.Authenticate(true, "demo", "wrong", data => done(data)));
		Assert.Equal("Error", refused.Status);
		Assert.Equal("Wrong login or password.\n", refused.Error.GetErrorMessages());

		UserData unanswered = Unanswered(() => Wait<UserData>(done => requests.Authenticate(false, "demo", "demo-password", data => done(data))));
		Assert.Equal("Error", unanswered.Status);
	}

	[Fact]
	public void FetchPacksWithAnimations()
	{
		string token = SignIn();
		PacksRequests requests = mClient.AddComponent<PacksRequests>();
		FetchedPacksData fetched = Wait<FetchedPacksData>(done => requests.FetchPacks(token, true, data => done(data)));

		Assert.Equal("Ok", fetched.Status);
		Assert.Equal(new[] { "Starter", "Used up" }, fetched.Packs.data.Select(p => p.attributes.pack_name));
		Assert.Equal(new[] { "1", "2" }, fetched.Packs.data[0].relationships.animations.data.Select(a => a.id));
		Assert.Equal(new[] { "Wave", "Walk" }, fetched.Packs.included.Select(a => a.attributes.animation_name));
		Assert.Equal("3", fetched.Packs.included[1].attributes.ui_bundle_version);

		FetchedPacksData refused = Wait<FetchedPacksData>(done => requests.FetchPacks("unknown", false, data => done(data)));
		Assert.Equal("Error", refused.Status);
		Assert.Equal("Error", Unanswered(() => Wait<FetchedPacksData>(done => requests.FetchPacks(token, false, data => done(data)))).Status);
		// a server error page instead of the service's body
		Assert.Equal("Error", new FetchedPacksData("<html><body>Internal Server Error</body></html>", 500).Status);
	}

	[Fact]
	public void DecrementRendersAndResendUnsent()
	{
		string token = SignIn();
		RendersDecrementController controller = mClient.AddComponent<RendersDecrementController>();
		UserLocalData local = new UserLocalData("1", new List<Pack> { new Pack("1", 1, "Starter", 2, new List<Anim>()), new Pack("2", 2, "Used up", 0, new List<Anim>()) });
		controller.InitializeLocalData(local);
		Player.Step();
		Func<int, int> unsent = id => local.GetLocalPack(id).RendersNotSended;

		controller.SendDecrementRender(token, 1);
		// Pack 1 starts with 2 renders left; one accepted decrement takes it to 1.
		StepUntil(() => local.GetLocalPack(1).Pack.RendersLeft != 2);
		Assert.Equal(1, local.GetLocalPack(1).Pack.RendersLeft);

		controller.SendDecrementRender(token, 2);
		// Pack 2 has no renders left: its count stays 0 and the render is counted as unsent
		// instead.
		StepUntil(() => unsent(2) != 0);
		Assert.Equal(1, unsent(2));
		Assert.Equal(0, local.GetLocalPack(2).Pack.RendersLeft);

		controller.SendDecrementRender("unknown", 1);
		StepUntil(() => unsent(1) != 0);
		Assert.Equal(1, unsent(1));
		// Resending with a valid token clears pack 1's unsent render back to 0.
		controller.ResendDecrementRender(token, 1);
		StepUntil(() => unsent(1) != 1);
		Assert.Equal(0, unsent(1));

		// a render that the service did not hear of is kept to be resent
		Unanswered(() => { controller.SendDecrementRender(token, 1); StepUntil(() => unsent(1) != 0); return 0; });
		Assert.Equal(1, unsent(1));
		Assert.Equal(1, local.GetLocalPack(1).Pack.RendersLeft);
		Assert.Equal("Error", new PackData("{\"errors\":[{\"code\":422,\"error_code\":\"no_renders\",\"message\":\"No renders left.\"}]}", 422).Status);
	}

	[Fact]
	public void UserUpdateShowAndLogout()
	{
		string token = SignIn();
		UserRequests requests = mClient.GetComponent<UserRequests>();

		UserData updated = Wait<UserData>(done => requests.UserUpdate(token, "packs", data => done(data)));
		Assert.Equal(new[] { 1, 2 }, updated.UserInfo.data.included.Select(p => p.attributes.pack_id));
		Assert.Equal("Demo User", Wait<UserData>(done => requests.GetSingleUser(token, data => done(data))).UserInfo.data.attributes.name);
		// Order matters: after Logout the same token is expected to be refused by GetSingleUser.
		Assert.Equal("Ok", Wait<UserData>(done => requests.Logout(token, data => done(data))).Status);
		Assert.Equal("Error", Wait<UserData>(done => requests.GetSingleUser(token, data => done(data))).Status);
	}
}
