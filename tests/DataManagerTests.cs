using System;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;
using APISTATE = ApiTaskHelper.APISTATE;

public class DataManagerTests
{
	static DataManager.DataCallbackDelegate[] StrictHandlers(DataManager data)
	{
		return new DataManager.DataCallbackDelegate[]
		{
			data.onAssetsDone, data.onLoginDone, data.onFBBindDone, data.onSaveGameResultDone, data.onBigMapInfoDone,
			data.onUserInfoDone, data.onGetStagesDataDone, data.onToolsDataDone, data.onMinusEnergyDone,
			data.onCollectionsDone, data.onAwardDone, data.onContinueDaysDone, data.onCheckFirstLoginDone,
			data.onGetFriendListDone, data.onGetGoldProductsDone, data.onBuyCoinDone, data.onBuyToolDone,
			data.onBuyEnergyDone, data.onGetIAPProductDone, data.onBuyDiamondDone,
		};
	}

	[Fact]
	public void FailMissingStatusOrNotJsonIsAnErrorAndTimeoutStays()
	{
		DataManager data = TestGame.NewDataManager();
		foreach (DataManager.DataCallbackDelegate handler in StrictHandlers(data))
		{
			string name = handler.Method.Name;
			Assert.True(APISTATE.API_STATE_ERROR == handler(APISTATE.API_STATE_SUCCESS, "{\"status\":\"fail\"}"), name);
			Assert.True(APISTATE.API_STATE_ERROR == handler(APISTATE.API_STATE_SUCCESS, "{\"coin\":5}"), name);
			Assert.True(APISTATE.API_STATE_ERROR == handler(APISTATE.API_STATE_SUCCESS, "<html>502</html>"), name);
			Assert.True(APISTATE.API_STATE_TIMEOUT == handler(APISTATE.API_STATE_TIMEOUT, null), name);
		}
	}

	[Fact]
	public void TheFailuresTheGameHandlesItselfPassAsSuccess()
	{
		DataManager data = TestGame.NewDataManager();
		data.m_UserData.m_iEnergyCount = 0;
		data.m_UserData.m_iGoldCount = 7;
		data.m_UserData.m_iDiamondCount = 3;
		Assert.Equal(APISTATE.API_STATE_SUCCESS, data.onMinusEnergyDone(APISTATE.API_STATE_SUCCESS, "{\"status\":\"fail\",\"err_msg\":\"No Energy\"}"));
		Assert.Equal(APISTATE.API_STATE_SUCCESS, data.onAwardDone(APISTATE.API_STATE_SUCCESS, "{\"status\":\"fail\",\"error_msg\":\"已領取\"}"));
		Assert.Equal(APISTATE.API_STATE_SUCCESS, data.onBuyCoinDone(APISTATE.API_STATE_SUCCESS, "{\"status\":\"fail\",\"error_msg\":\"鑽石不足\"}"));
		Assert.Equal(APISTATE.API_STATE_SUCCESS, data.onBuyEnergyDone(APISTATE.API_STATE_SUCCESS, "{\"status\":\"fail\",\"error_msg\":\"鑽石不足\"}"));
		Assert.Equal(APISTATE.API_STATE_SUCCESS, data.onBuyDiamondDone(APISTATE.API_STATE_SUCCESS, "{\"status\":\"fail\",\"error_msg\":\"重複的購買要求\"}"));
		Assert.Equal(0, data.m_UserData.m_iEnergyCount);
		Assert.Equal(7, data.m_UserData.m_iGoldCount);
		Assert.Equal(3, data.m_UserData.m_iDiamondCount);
		// the same answers with another message stay errors
		Assert.Equal(APISTATE.API_STATE_ERROR, data.onMinusEnergyDone(APISTATE.API_STATE_SUCCESS, "{\"status\":\"fail\",\"err_msg\":\"Bad Token\"}"));
		Assert.Equal(APISTATE.API_STATE_ERROR, data.onBuyDiamondDone(APISTATE.API_STATE_SUCCESS, "{\"status\":\"fail\",\"error_msg\":\"Bad Receipt\"}"));
	}

	[Fact]
	public void FirstStartTakesTheDeviceLanguageLaterStartsTheSavedOne()
	{
		CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
		try
		{
			PlayerPrefs.SetString("LocaleLanguage", string.Empty);
			Thread.CurrentThread.CurrentUICulture = new CultureInfo("ja-JP");
			DataManager data = TestGame.NewDataManager();
			Assert.Equal(Native.Language.Japanese, data.m_UserData.m_eLanguage);
			Assert.Equal("Japanese", Localization.language);
			Assert.Equal("ja", data.m_strLanguage);

			PlayerPrefs.SetString("LocaleLanguage", "TraditionalChinese");
			data = TestGame.NewDataManager();
			Assert.Equal(Native.Language.Chinese_T, data.m_UserData.m_eLanguage);
			Assert.Equal("TraditionalChinese", Localization.language);
			Assert.Equal("zh_TW", data.m_strLanguage);
		}
		finally
		{
			Thread.CurrentThread.CurrentUICulture = culture;
			PlayerPrefs.SetString("LocaleLanguage", "English");
			TestGame.NewDataManager();
		}
	}

	[Fact]
	public void TipStagesLoadFromTheShippedFileAndBadTextIsIgnored()
	{
		DataManager data = TestGame.NewDataManager();
		data.LoadTipStageData(File.ReadAllText(Application.dataPath + "/EditorAsset/File/TipStages.txt"));
		Assert.True(data.m_TipStages["State1-1"].m_bPassPopUp);
		data.LoadTipStageData("not json");
		Assert.True(data.m_TipStages.ContainsKey("State1-1"));
	}

	[Fact]
	public void XORMethodRoundTrips()
	{
		string text = "guest_0042:密碼";
		Assert.NotEqual(text, DataManager.XORMethod(text));
		Assert.Equal(text, DataManager.XORMethod(DataManager.XORMethod(text)));
	}
}
