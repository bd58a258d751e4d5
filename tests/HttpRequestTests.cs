/*
 * Exercises the HTTP layer against TestGame.Server. It covers the asset list request through
 * ApiTaskHelper, the zip download through HttpRequestHelper and a plain GetData page read.
 * TestGame.Wait turns each request's callback into a returned value. Failures are steered by
 * stopping the server or by calling FailNext on one endpoint.
 */
using System;
using System.IO;
using System.IO.Compression;
using LitJson;
using Xunit;
using APISTATE = ApiTaskHelper.APISTATE;

public class HttpRequestTests
{
	/// <summary>
	/// Gives ApiTaskHelper both data.onAssetsDone and a callback that packs state and text into a
	/// tuple, which TestGame.Wait then returns.
	/// </summary>
	static Tuple<APISTATE, string> GetAssets(DataManager data)
	{
		return TestGame.Wait<Tuple<APISTATE, string>>(done => ApiTaskHelper.doGetAssets(
			(state, text) => done(Tuple.Create(state, text)), data.onAssetsDone, data.m_strAppId, data.m_strPlatform, data.m_strVersion));
	}

	[Fact]
	public void GetAssetsAnswerPassesDataManagerThenReachesTheCaller()
	{
		DataManager data = TestGame.NewDataManager();
		Tuple<APISTATE, string> answer = GetAssets(data);
		Assert.Equal(APISTATE.API_STATE_SUCCESS, answer.Item1);
		Assert.EndsWith(".zip", JsonMapper.ToObject(answer.Item2)["assets"][0]["url"].ToString());

		// FailNext on get_assets.php turns the following request into API_STATE_ERROR for the same
		// DataManager.
		TestGame.Server.FailNext("get_assets.php");
		Assert.Equal(APISTATE.API_STATE_ERROR, GetAssets(data).Item1);
	}

	[Fact]
	public void ALoginHostThatIsNotListeningTimesOut()
	{
		DataManager data = TestGame.NewDataManager();
		int port = TestGame.Server.Port;
		// The port is kept so that finally can restart the server where later tests expect it.
		// With nothing listening, the request ends as API_STATE_TIMEOUT rather than ERROR.
		TestGame.Server.Stop();
		try
		{
			Assert.Equal(APISTATE.API_STATE_TIMEOUT, GetAssets(data).Item1);
		}
		finally
		{
			TestGame.Server.Start(port);
		}
	}

	static APISTATE DownloadZip(DataManager data, string url, string version)
	{
		return TestGame.Wait<APISTATE>(done => new HttpRequestHelper().DownloadZip(
			url, version, (state, text) => done(state), data.onDownloadAssetsZipDone));
	}

	[Fact]
	public void DownloadZipSavesTheListedZipUnlessTheSameOrNewerIsKept()
	{
		DataManager data = TestGame.NewDataManager();
		string url = JsonMapper.ToObject(GetAssets(data).Item2)["assets"][0]["url"].ToString();
		string file = data.m_strAssetsDataPath + Path.GetFileName(url);
		// Removing both the file and the url's entry in m_lDownloadAssetsInfo makes the first
		// download unconditional.
		File.Delete(file);
		data.m_lDownloadAssetsInfo.Remove(url);

		Assert.Equal(APISTATE.API_STATE_SUCCESS, DownloadZip(data, url, "1.0.0.1"));
		using (ZipArchive zip = ZipFile.OpenRead(file))
		{
			Assert.NotNull(zip.GetEntry("TipStages.txt"));
		}

		File.Delete(file);
		data.m_lDownloadAssetsInfo[url] = "1.0.0.1";
		Assert.Equal(APISTATE.API_STATE_SUCCESS, DownloadZip(data, url, "1.0.0.1"));
		Assert.False(File.Exists(file));
		Assert.Equal(APISTATE.API_STATE_SUCCESS, DownloadZip(data, url, "1.0.0.0"));
		Assert.False(File.Exists(file));
		Assert.Equal(APISTATE.API_STATE_SUCCESS, DownloadZip(data, url, "1.0.1.0"));
		Assert.True(File.Exists(file));
	}

	[Fact]
	public void GetDataReadsAPage()
	{
		Tuple<APISTATE, string> page = TestGame.Wait<Tuple<APISTATE, string>>(done => new HttpRequestHelper().GetData(
			TestGame.Server.Url + "get_assets.php", (state, text) => done(Tuple.Create(state, text)), null));
		Assert.Equal(APISTATE.API_STATE_SUCCESS, page.Item1);
		Assert.Equal("ok", JsonMapper.ToObject(page.Item2)["status"].ToString());
	}
}
