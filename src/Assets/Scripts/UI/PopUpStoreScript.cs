/*
 * Runs one popup that is either a friend list, a coin store or a diamond store, chosen by
 * SetInformation after the popup is created. Each request records its step in m_eActionState, and
 * its result comes back through HandleApiCallback tagged with that step. Update reads one queued
 * message per frame and branches on the tag, so a flow advances one step at a time. For example,
 * the diamond flow runs product list, billing init, inventory query, cell building, purchase,
 * receipt upload and consume in that order. PopUpBoxLeftButtonCallback reads the same
 * m_eActionState to decide what a popup confirmation or retry repeats.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// Pop up store script.
/// </summary>
public class PopUpStoreScript : ApiHandlerScene{
    /// <summary>
    /// Cached UIGrid of ScrollViewGrid. The content coroutines call Reposition on it after every
    /// added cell.
    /// </summary>
    private UIGrid m_Grid;
    /// <summary>
    /// Friend cell whose button started the current friend request. Update writes the server's next
    /// action back into it and redraws its button, so it must still point at that cell when the
    /// reply arrives.
    /// </summary>
    private FriendObjScript m_TouchFriendScript = null;

    public UITexture TitleTexture;
    public UIPanel ScrollViewView;
    public GameObject ScrollViewGrid;
    public AudioSource PopUpSound;
    public GoogleAnalyticsV3 GoogleAnalytics;

    /// <summary>
    /// Chosen popup kind. Until SetInformation runs it holds the enum's first value, TYPE_FRIEND,
    /// which OnDestroy also reads.
    /// </summary>
    private POPUPTYPE m_eType;

    /// <summary>
    /// Numbers each step a request or IAP event can report. The value is passed as an int to
    /// HandleApiCallback and cast back in Update, so both sides must use this same enum.
    /// </summary>
    private enum ACTION_STATE{
        ACTION_GET_DIAMOND_SALE_LIST, //0
        ACTION_ANDROID_IAB_INIT, //1
        ACTION_GET_IAP_PRODUCT_LIST, //2
        ACTION_IAP_CALLBACK, //3
        ACTION_CHECK_RECOVER_PURCHASE, //4
        ACTION_GET_GOLD_SALE_LIST,//5
        ACTION_GET_FRIEND_LIST,//6
        ACTION_BUY_COIN_SHOW, //7
        ACTION_BUY_COIN, //8
        ACTION_BUY_DIAMOND_THROUGH_STORE, //9
        ACTION_UPLOAD_RECEIPT, //10
        ACTION_LESS_DIAMOND, //11
        ACTION_FRIEND_SEND, //12
        ACTION_FRIEND_GET,//13
        ACTION_FRIEND_REQUEST,//14
        ACTION_FRIEND_HELP,//15
    }

    /// <summary>
    /// Step of the request in flight. It is overwritten by every new request and IAP event, and the
    /// popup button callbacks read whatever value it holds last.
    /// </summary>
    private ACTION_STATE m_eActionState;

    /// <summary>
    /// Picks which list SetInformation loads and how CellOnClick treats a tapped store cell.
    /// </summary>
    public enum POPUPTYPE{
        TYPE_FRIEND,
        TYPE_STORE_COIN,
        TYPE_STORE_DIAMOND,
    }

    /// <summary>
    /// Set when a friend action reply says the friend data is stale. A retry then reloads the whole
    /// friend list instead of repeating the action.
    /// </summary>
    private bool m_bFriendNeedRefresh = false;
    /// <summary>
    /// Origin code sent as a string with every friend request. It stays -1 unless SetInformation is
    /// given one for TYPE_FRIEND.
    /// </summary>
    private int m_iFriendComeFrom;

    /// <summary>
    /// Caches the grid, layers the scroll panel and resets per-popup state. SetInformation must run
    /// after this, or the reset here would overwrite the friend origin it stores.
    /// </summary>
    protected override void Awake(){
        base.Awake();

        m_Grid = ScrollViewGrid.GetComponent<UIGrid>();

        // The scroll panel gets a depth one above this popup's own panel and the same sorting
        // order, so the list draws over the popup's background.
        if(ScrollViewView != null){
            UIPanel panel = GetComponent<UIPanel>();
            if(panel != null){
                ScrollViewView.depth = panel.depth + 1;
                ScrollViewView.sortingOrder = panel.sortingOrder;
            }
        }

        if(PopUpSound != null)
        {
            if(DataManager.GetInstance().m_bSoundOn == true)
                PopUpSound.Play();
        }

        // These fields persist across requests, so each new popup starts from a clean slate here.
        m_iFriendComeFrom = -1;
        m_TouchFriendScript = null;

        m_strBuyProductName = string.Empty;
        m_bIsRecovering = false;
        m_iRecoverIdx = 0;

        m_bFriendNeedRefresh = false;

    }
    
    // Update is called once per frame
    void Update(){
        // Handle api messages in queue
        if(this.m_MsgQueue != null && m_MsgQueue.Count > 0){
            // Only one message is handled per frame. A burst of callbacks is therefore spread over
            // several frames, in queue order.
            ApiHandlerScene.MessageData msg = this.m_MsgQueue.Dequeue();

            // msg is passed by ref before the state check, so any change made to it there is what
            // the branches below see.
            HandleApiUnSuccessState(ref msg);

            if(ApiTaskHelper.APISTATE.API_STATE_SUCCESS.Equals(msg.eApiState)){
                // The gold product list has been loaded, so the coin cells are built over the next
                // frames.
                if(ACTION_STATE.ACTION_GET_GOLD_SALE_LIST.Equals((ACTION_STATE)msg.iApiState))
                {
                    LoadingProgress(0.5f);
                    StartCoroutine(GetCoinSaleContent());   
                }
                else if(ACTION_STATE.ACTION_GET_DIAMOND_SALE_LIST.Equals((ACTION_STATE)msg.iApiState))
                {
                    // Sale list loaded. If purchasing is not yet known to work, billing is
                    // initialised first, and its supported or not-supported event later reports
                    // ACTION_ANDROID_IAB_INIT. Otherwise the inventory query starts at once.
                    LoadingProgress(0.5f);

                    //IAP zone
                    if(DataManager.GetInstance().m_bCanMakePurchase == false)
                    {
                        //IAP Api need init
                        GoogleIAB.init(DataManager.GetInstance().m_strIABKey);
                    }
                    else
                    {
                        doGetIAPProudctList();
                    }
                }
                else if(ACTION_STATE.ACTION_ANDROID_IAB_INIT.Equals((ACTION_STATE)msg.iApiState))
                {
                    // Reached from both billing events. doGetIAPProudctList itself checks
                    // m_bCanMakePurchase and shows the not-supported message when billing failed.
                    doGetIAPProudctList();
                }
                else if (ACTION_STATE.ACTION_GET_IAP_PRODUCT_LIST.Equals((ACTION_STATE)msg.iApiState))
                {
                    // The inventory query finished and m_InventoryList is filled, so the diamond
                    // cells are built and leftover purchases are checked afterwards.
                    LoadingProgress(0.8f);
                    StartCoroutine(GetDiamondSaleContent()); 
                } 
                else if(ACTION_STATE.ACTION_IAP_CALLBACK.Equals((ACTION_STATE)msg.iApiState))
                {
                    // information is a code set by the IAP event handlers: -1 means a billing
                    // failure whose error text is in strMessage, 0 means a purchase succeeded and
                    // its receipt must go to the server, and 1 means a consume succeeded and the
                    // diamonds are granted.
                    if((int)msg.information == -1)
                    {
                        PopUpBoxHandler.OpenPopUpConfirm(true,this.gameObject,msg.strMessage,this);//popupbox parameter

                        ShowLoading(false);
                    }
                    else if((int)msg.information == 0)
                    {
                        // A fresh purchase goes to the server before it is consumed. If the upload
                        // fails, the purchase stays unconsumed in the store inventory and shows up
                        // in the next query as a leftover.
                        doUploadReceipt();
                    }
                    else if((int)msg.information == 1)
                    {
                        // The diamond count is read from DataManager.
                        DataManager.GoogleAnalyticTrackEvents(ref GoogleAnalytics,"購買","鑽石",m_strBuyProductName,0);
                        MenuScript script = GameObject.Find("GameWorld").GetComponent<MenuScript>();
                        if(script != null)
                            script.IncreaseDiamond(DataManager.GetInstance().m_UserData.m_iDiamondCount);

                        // Outside recovery, each consume ends with a success message. During
                        // recovery, the next leftover order is processed instead.
                        if(m_bIsRecovering == false)
                        {
                            //order complete without any problem
                            PopUpBoxHandler.OpenPopUpConfirm(true,this.gameObject,Localization.Get("BuyDiamondSuccess"),this);//popupbox parameter
                            ShowLoading(false);
                        }
                        else
                        {
                            // Moves to the next leftover order. StartRecoverPurchase shows the
                            // completion message once the index reaches the list count.
                            m_iRecoverIdx++;
                            StartRecoverPurchase();
                        }
                    }
                }
                else if (ACTION_STATE.ACTION_GET_FRIEND_LIST.Equals((ACTION_STATE)msg.iApiState))
                {
                    LoadingProgress(0.8f);
                    StartCoroutine(GetFriendContent());
                }
                else if (ACTION_STATE.ACTION_BUY_COIN.Equals((ACTION_STATE)msg.iApiState))
                {
                    // information -1 means the diamond balance was too low. Any other value is the
                    // coin amount added, which is 0 when the reply had neither key.
                    LoadingProgress(0f);
                    if(msg.information != null)
                    {
                        if((int)msg.information == -1)
                        {
                            //diamond not enough
                            m_eActionState = ACTION_STATE.ACTION_LESS_DIAMOND;
                            // Setting ACTION_LESS_DIAMOND first makes the left button of this
                            // decision box open the diamond store.
                            PopUpBoxHandler.OpenPopUpDecisionBox(true,this.gameObject,Localization.Get("MsgBoxLessDiamond"),this);//popupbox parameter
                        }
                        else
                        {
                            DataManager.GoogleAnalyticTrackEvents(ref GoogleAnalytics,"購買","金幣",m_strBuyProductName,0);
                            MenuScript script = GameObject.Find("GameWorld").GetComponent<MenuScript>();
                            if(script != null)
                                script.IncreaseCoin(DataManager.GetInstance().m_UserData.m_iGoldCount,DataManager.GetInstance().m_UserData.m_iDiamondCount);

                            string strMsg = Localization.Get("BuyXCoinSuccess");
                            // The localized text takes the number of coins added, such as 500, as
                            // its {0} argument.
                            strMsg = string.Format(strMsg,(int)msg.information);
                            PopUpBoxHandler.OpenPopUpConfirm(true,this.gameObject,strMsg,this);//popupbox parameter
                        }

                    }
                    ShowLoading(false);
                }
                else if (ACTION_STATE.ACTION_FRIEND_GET.Equals((ACTION_STATE)msg.iApiState) 
                         || ACTION_STATE.ACTION_FRIEND_SEND.Equals((ACTION_STATE)msg.iApiState) 
                         || ACTION_STATE.ACTION_FRIEND_REQUEST.Equals((ACTION_STATE)msg.iApiState) 
                         || ACTION_STATE.ACTION_FRIEND_HELP.Equals((ACTION_STATE)msg.iApiState) )
                {
                    // Cleared on every reply, so only a stale-data reply makes the next retry
                    // reload the list.
                    m_bFriendNeedRefresh = false;
                    // -1000 is the code onFriendActionDone sets when the server's status is
                    // "fail".
                    if (msg.information != null && (int)msg.information == -1000)
                    {
                        //friend info is out-of-date, need to refresh friend list
                        m_bFriendNeedRefresh = true;
                        PopUpBoxHandler.OpenRetryMessageBox(true, this.gameObject, Localization.Get("UnknownErrorMsg"), this);//popupbox parameter
                    }
                    else
                    {
                        if (m_TouchFriendScript != null)
                        {
                            // information is the server's next_action for this friend. If it is
                            // null, the cell keeps its old action and only redraws its button.
                            if (msg.information != null)
                                m_TouchFriendScript.MyFriendData.m_iAction = (int)msg.information;
                            m_TouchFriendScript.ReSetButtonType();
                        }
                        // Only taking energy changes the player's own energy, so only this branch
                        // refreshes it on the menu.
                        if (ACTION_STATE.ACTION_FRIEND_GET.Equals((ACTION_STATE)msg.iApiState))
                        {
                            // refresh energy
                            MenuScript script = GameObject.Find("GameWorld").GetComponent<MenuScript>();
                            if (script != null)
                                script.RefreshEnergy();
                            PopUpBoxHandler.OpenPopUpConfirm(true, this.gameObject, Localization.Get("GainEnergyFromFriend"), this);//popupbox parameter
                        }
                        else if (ACTION_STATE.ACTION_FRIEND_SEND.Equals((ACTION_STATE)msg.iApiState))
                        {
                            PopUpBoxHandler.OpenPopUpConfirm(true, this.gameObject, Localization.Get("SendEnergyToFriend"), this);//popupbox parameter
                        }
                        else if (ACTION_STATE.ACTION_FRIEND_HELP.Equals((ACTION_STATE)msg.iApiState))
                        {
                            PopUpBoxHandler.OpenPopUpConfirm(true, this.gameObject, Localization.Get("HelpEnergy"), this);//popupbox parameter
                        }
                        else
                        {
                            PopUpBoxHandler.OpenPopUpConfirm(true, this.gameObject, Localization.Get("SendRequestToFriend"), this);//popupbox parameter
                        }
                    }
                    ShowLoading(false);
                }
                else if(ACTION_STATE.ACTION_UPLOAD_RECEIPT.Equals((ACTION_STATE)msg.iApiState)){
                    // The server has the receipt, so the purchase can now be consumed. The consume
                    // event then reports code 1, or -1 on failure.
                    LoadingProgress(0.9f);
                    GoogleIAB.consumeProduct(m_TransactionData.m_strSku);
                }

            
            }
            else{
                // On failure the tapped friend cell's button is redrawn from its unchanged action
                // so it can be tapped again. In every failed case the loading display is hidden.
                if (ACTION_STATE.ACTION_FRIEND_GET.Equals((ACTION_STATE)msg.iApiState)
                    || ACTION_STATE.ACTION_FRIEND_SEND.Equals((ACTION_STATE)msg.iApiState)
                    || ACTION_STATE.ACTION_FRIEND_REQUEST.Equals((ACTION_STATE)msg.iApiState)
                    || ACTION_STATE.ACTION_FRIEND_HELP.Equals((ACTION_STATE)msg.iApiState))
                {
                    if (m_TouchFriendScript != null)
                    {
                        m_TouchFriendScript.ReSetButtonType();
                    }
                }
                ShowLoading(false);
            }
            
        }
    }
    
    // Interface for other class to call
    public void SetInformation(POPUPTYPE eType,int comeFromWhere = -1){
        // Public entry point called after creation. It sets the title texture for the chosen kind
        // and starts that kind's first request, and all later steps follow from the replies.
        m_eType = eType;
        if(m_eType.Equals(POPUPTYPE.TYPE_FRIEND)){
            Texture tx = Resources.Load("friend", typeof(Texture)) as Texture;
            TitleTexture.mainTexture = tx;
            TitleTexture.MakePixelPerfect();

            // Stored before the list request, because every friend request sends it.
            m_iFriendComeFrom = comeFromWhere;

            //set scroller
            doGetFriendList ();
        }
        else if(m_eType.Equals(POPUPTYPE.TYPE_STORE_COIN)){

            // The title image name gets a language suffix. For example, Japanese gives
            // buy_gold_jp, and any language not listed gives the _en image.
            string resourceName = "buy_gold";
            if(Localization.language.Equals("TraditionalChinese")){
                resourceName += "_tw";
            }
            else if (Localization.language.Equals("SimplifiedChinese")){
                resourceName += "_cn";
            }
            else if (Localization.language.Equals("Japanese")){
                resourceName += "_jp";
            }
            else {
                resourceName += "_en";
            }

            Texture tx = Resources.Load(resourceName, typeof(Texture)) as Texture;
            TitleTexture.mainTexture = tx;
            TitleTexture.MakePixelPerfect();

            doGetGoldSaleList();

        }
        else if(m_eType.Equals(POPUPTYPE.TYPE_STORE_DIAMOND))
        {
            //IAP zone
            GoogleIABManager.billingSupportedEvent += billingSupportedEvent;
            // These eight subscriptions to the static billing events are made only for the diamond
            // store, and OnDestroy removes the same eight.
            GoogleIABManager.billingNotSupportedEvent += billingNotSupportedEvent;
            GoogleIABManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
            GoogleIABManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
            GoogleIABManager.purchaseSucceededEvent += purchaseSucceededEvent;
            GoogleIABManager.purchaseFailedEvent += purchaseFailedEvent;
            GoogleIABManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
            GoogleIABManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;

            // Both objects exist only in the diamond store. The purchase, recovery and inventory
            // handlers write into them.
            m_TransactionData = new TransactionData();
            m_InventoryList = new System.Collections.Generic.List<TransactionData>();

            string resourceName = "buy_diamond";
            if(Localization.language.Equals("TraditionalChinese")){
                resourceName += "_tw";
            }
            else if (Localization.language.Equals("SimplifiedChinese")){
                resourceName += "_cn";
            }
            else if (Localization.language.Equals("Japanese")){
                resourceName += "_jp";
            }
            else {
                resourceName += "_en";
            }

            Texture tx = Resources.Load(resourceName, typeof(Texture)) as Texture;
            TitleTexture.mainTexture = tx;
            TitleTexture.MakePixelPerfect();

            doGetDiamondSaleList();

        }
        // The title stays hidden until a texture is set for the chosen kind.
        TitleTexture.enabled = true;
    }

    /// <summary>
    /// The billing events are static, so without these removals they would keep calling handlers of
    /// a destroyed popup. The type check mirrors the subscription in SetInformation.
    /// </summary>
    void OnDestroy(){
        //IAP zone
        if(m_eType.Equals(POPUPTYPE.TYPE_STORE_DIAMOND))
        {
            GoogleIABManager.billingSupportedEvent -= billingSupportedEvent;
            GoogleIABManager.billingNotSupportedEvent -= billingNotSupportedEvent;
            GoogleIABManager.queryInventorySucceededEvent -= queryInventorySucceededEvent;
            GoogleIABManager.queryInventoryFailedEvent -= queryInventoryFailedEvent;
            GoogleIABManager.purchaseSucceededEvent -= purchaseSucceededEvent;
            GoogleIABManager.purchaseFailedEvent -= purchaseFailedEvent;
            GoogleIABManager.consumePurchaseSucceededEvent -= consumePurchaseSucceededEvent;
            GoogleIABManager.consumePurchaseFailedEvent -= consumePurchaseFailedEvent;
        }
    }
    
    /// <summary>
    /// Gets  friend list.
    /// </summary>
    private void doGetFriendList(){
        // Clears the grid and requests the friend list. It is used both for the first load and
        // whenever a retry needs fresh friend data.
        LoadingProgress(0f);
        m_eActionState = ACTION_STATE.ACTION_GET_FRIEND_LIST;
        
        //only clear gird child
        for (int i = 0; i < ScrollViewGrid.transform.childCount; i++)
        {
            // Destroy only takes effect at the end of the frame. DetachChildren below therefore
            // removes the old cells from the grid at once, so the rebuilt list does not count
            // them.
            if (ScrollViewGrid.transform.GetChild(i) != null && ScrollViewGrid.transform.GetChild(i).gameObject != null)
            {
                GameObject.Destroy(ScrollViewGrid.transform.GetChild(i).gameObject);
            }
        }
        ScrollViewGrid.transform.DetachChildren();

        //Call task to to get friend list
        doGetFriendsListTask(new ApiTaskHelper.CallbackDelegate (onGetListDone),new DataManager.DataCallbackDelegate(DataManager.GetInstance().onGetFriendListDone),DataManager.GetInstance().m_strRedirectURL,DataManager.GetInstance().m_strRedirectPort,DataManager.GetInstance().m_strFENTATRAToken,m_iFriendComeFrom.ToString());
        
    }
    
    /// <summary>
    /// Builds one FriendObj cell per entry in DataManager's friend list, yielding until each prefab
    /// load completes. The grid is repositioned after each cell, so the list grows while loading.
    /// </summary>
    private IEnumerator GetFriendContent(){
        LoadingProgress(1f);
        for(int i =0;i< DataManager.GetInstance().m_FriendData.Count;i++)
        {
            ResourceRequest rr = Resources.LoadAsync("FriendObj",typeof(GameObject));
            yield return rr;
            if(rr != null)
            {
                GameObject GameObj  = NGUITools.AddChild(ScrollViewGrid,(GameObject)rr.asset);
                FriendObjScript script = GameObj.GetComponent<FriendObjScript>();
                if(script != null)
                {
                    FriendData fData = DataManager.GetInstance().m_FriendData[i];
                    // Cells get a one-based index: the first friend is set up with 1.
                    script.SetUpData(i+1,fData);
                }
               m_Grid.Reposition();
            }
        }

        ShowLoading(false);
    }
    
    
    /// <summary>
    /// Builds one StoreObj cell per gold product, after waiting one frame. Each cell gets its list
    /// index, which CellOnClick later uses to find the product.
    /// </summary>
    private IEnumerator GetCoinSaleContent(){
        LoadingProgress(1f);

        yield return null;
        
        for(int i =0;i< DataManager.GetInstance().m_GoldProducts.Count;i++)
        {
            ResourceRequest rr = Resources.LoadAsync("StoreObj",typeof(GameObject));
            yield return rr;
            if(rr != null)
            {
                GameObject GameObj  = NGUITools.AddChild(ScrollViewGrid,(GameObject)rr.asset);

                StoreObjScript script = GameObj.GetComponent<StoreObjScript>();
                if(script != null)
                {
                    GoldProduct data = DataManager.GetInstance().m_GoldProducts[i];

                    // The icon name decides the cell size for the three known gold icons. Any
                    // other name falls through to the digit count below.
                    string size = null;
                    if(string.IsNullOrEmpty(data.m_strImageName) == false)
                    {
                        if("list_icon_gold03".Equals(data.m_strImageName))
                            size = "L";
                        else if ("list_icon_gold02".Equals(data.m_strImageName))
                            size = "M";
                        else if ("list_icon_gold01".Equals(data.m_strImageName))
                            size = "S";
                    }

                    // The size comes from the number of digits in the coin count. For example,
                    // 2500 has four digits and gives "M", and 12000 gives "L".
                    if(string.IsNullOrEmpty(size) == true)
                    {
                        string temp = data.m_iCoinCount.ToString();
                        if(temp.Length<=3) {//1~999
                            size = "S";
                        }else if(temp.Length<=4){// 1000~9999
                            size = "M";
                        }else{ // 10000~
                            size = "L";
                        }
                    }
                    // For gold, the price passed to the cell is the diamond cost.
                    script.SetUpData(m_eType,size,i,data.m_iCoinCount,data.m_iBouns,data.m_iDiamondNeed);
                }

                m_Grid.Reposition();

            }
        }

        ShowLoading(false);
    }
    
    /// <summary>
    /// Builds the diamond cells in the same way as the gold list, but with IAP products and their
    /// money price, then checks for unfinished orders.
    /// </summary>
    private IEnumerator GetDiamondSaleContent(){
        LoadingProgress(1f);

        yield return null;

        //IAP zone
        for(int i = 0;i<DataManager.GetInstance().m_IAPProducts.Count;i++)
        {
            ResourceRequest rr = Resources.LoadAsync("StoreObj",typeof(GameObject));
            yield return rr;
            if(rr != null)
            {
                GameObject GameObj  = NGUITools.AddChild(ScrollViewGrid,(GameObject)rr.asset);
                StoreObjScript script = GameObj.GetComponent<StoreObjScript>();
                if(script != null)
                {
                    DiamondProduct data = DataManager.GetInstance().m_IAPProducts[i];

                    string size = null;
                    if(string.IsNullOrEmpty(data.m_strImageName) == false)
                    {
                        if("list_icon_diamond03".Equals(data.m_strImageName))
                            size = "L";
                        else if ("list_icon_diamond02".Equals(data.m_strImageName))
                            size = "M";
                        else if ("list_icon_diamond01".Equals(data.m_strImageName))
                            size = "S";
                    }

                    // The digit rule uses smaller bounds here. For example, 60 diamonds has two
                    // digits and gives "M", and 120 gives "L".
                    if(string.IsNullOrEmpty(size) == true)
                    {
                        string temp = data.m_iDiamond.ToString();
                        if(temp.Length<=1) {//1~9
                            size = "S";
                        }else if(temp.Length<=2){// 10~99
                            size = "M";
                        }else{ // 100~
                            size = "L";
                        }
                    }

                    script.SetUpData(m_eType,size,i,data.m_iDiamond,data.m_iBonus,data.m_fPrice);
                }
                m_Grid.Reposition();
            }
        }

        ShowLoading(false);

        // This runs after every cell exists, so the recovery prompt appears over a complete store.
        CheckNeedRecoverPurchase();

    }
    
    /// <summary>
    /// Prompts only when the last inventory query returned purchases. m_eActionState is set first,
    /// so the box's left button starts recovery.
    /// </summary>
    private void CheckNeedRecoverPurchase(){
        
        if(m_InventoryList.Count >0)
        {
            //popup message box for proccessing last orders
            m_eActionState = ACTION_STATE.ACTION_CHECK_RECOVER_PURCHASE;
            PopUpBoxHandler.OpenPopUpDecisionBox(true,this.gameObject,Localization.Get("HandlLastShopList"),this);//popupbox parameter
        }
        
    }
    
    /// <summary>
    /// Destroying the popup also triggers OnDestroy, which unsubscribes the billing events.
    /// </summary>
    public void CloseButton(){
        Object.Destroy(this.gameObject);
    }
    
    /// <summary>
    /// Gets  diamond products.
    /// </summary>
    private void doGetDiamondSaleList(){
        LoadingProgress(0f);
        // First step of the diamond flow. Its reply is handled in Update, which decides between
        // billing init and the inventory query.
        m_eActionState = ACTION_STATE.ACTION_GET_DIAMOND_SALE_LIST;
        doGetIAPProductsTask(new ApiTaskHelper.CallbackDelegate (onGetListDone),new DataManager.DataCallbackDelegate(DataManager.GetInstance().onGetIAPProductDone),DataManager.GetInstance().m_strRedirectURL,DataManager.GetInstance().m_strRedirectPort,DataManager.GetInstance().m_strFENTATRAToken);
        
    }
    
    /// <summary>
    /// Requests the gold products. Update builds the cells from the reply.
    /// </summary>
    private void doGetGoldSaleList(){
        LoadingProgress(0f);
        m_eActionState = ACTION_STATE.ACTION_GET_GOLD_SALE_LIST;
        doGetGoldProductsTask(new ApiTaskHelper.CallbackDelegate (onGetListDone),new DataManager.DataCallbackDelegate(DataManager.GetInstance().onGetGoldProductsDone),DataManager.GetInstance().m_strRedirectURL,DataManager.GetInstance().m_strRedirectPort,DataManager.GetInstance().m_strFENTATRAToken);
    }

    
    /// <summary>
    /// Shared reply handler for the three list requests. The step tag comes from m_eActionState, so
    /// it must still hold the step of the request that just returned.
    /// </summary>
    private void onGetListDone(ApiTaskHelper.APISTATE eApiStatus,string strResult){
        HandleApiCallback((int)m_eActionState,eApiStatus,strResult,null);
    }

    /// <summary>
    /// Name of the product being bought. For gold it is the product name sent to doBuyCoin, and for
    /// diamonds it is the IAP SKU, and it also serves as the analytics label.
    /// </summary>
    private string m_strBuyProductName;
    /// <summary>
    /// Purchase currently being uploaded or consumed. Recovery reuses this one object for each
    /// leftover order.
    /// </summary>
    private TransactionData m_TransactionData;
    /// <summary>
    /// True while leftover orders are being processed. A successful consume then moves to the next
    /// order instead of showing a message.
    /// </summary>
    private bool m_bIsRecovering;
    /// <summary>
    /// Index into m_InventoryList of the leftover order being recovered.
    /// </summary>
    private int m_iRecoverIdx;
    /// <summary>
    /// Purchases returned by the last inventory query, each marked for upload or consume only.
    /// </summary>
    private List<TransactionData> m_InventoryList;


    /// <summary>
    /// Asks the server to exchange diamonds for the named gold product. It is called only after the
    /// player confirms the decision box.
    /// </summary>
    private void doBuyCoin(string productName){
        LoadingProgress(0f);
        m_eActionState = ACTION_STATE.ACTION_BUY_COIN;
        doBuyGoldTask(new ApiTaskHelper.CallbackDelegate(onBuyCoinDone),new DataManager.DataCallbackDelegate(DataManager.GetInstance().onBuyCoinDone),DataManager.GetInstance().m_strRedirectURL,DataManager.GetInstance().m_strRedirectPort,DataManager.GetInstance().m_strFENTATRAToken,productName);
    }
    /// <summary>
    /// Turns the buy reply into the code that Update reads.
    /// </summary>
    private void onBuyCoinDone(ApiTaskHelper.APISTATE eApiStatus,string strResult){

        // Starts as 0, so a success reply with neither key reports 0 coins, and a failed call also
        // passes 0.
        object info = 0;
        if(ApiTaskHelper.APISTATE.API_STATE_SUCCESS.Equals(eApiStatus))
        {

            //check error
            JsonData json = JsonMapper.ToObject(strResult);
            System.Collections.IDictionary dict = (System.Collections.IDictionary)json;
            if(dict != null)
            {
                // This specific error text from the server is the only one mapped to -1, the
                // not-enough-diamonds case.
                if(dict.Contains("error_msg") == true && json["error_msg"].IsString == true && "鑽石不足".Equals(json["error_msg"].ToString()))
                {
                    info = -1;
                }
                else if(dict.Contains("coin added") == true && json["coin added"].IsInt == true)
                {
                    // The reply's "coin added" value becomes the amount shown in the success
                    // message.
                    info = (int)json["coin added"];
                  
                }
            }
        }

        HandleApiCallback((int)m_eActionState,eApiStatus,strResult,info);
    }


    //IAP
    private void doGetIAPProudctList(){

        LoadingProgress(0.3f);
        // Collects every IAP product name as a SKU and queries the store inventory for them. The
        // query's events decide whether the diamond cells get built.
        m_eActionState = ACTION_STATE.ACTION_GET_IAP_PRODUCT_LIST;
        
        //get skus string list from DataManager.GetInstance().m_IAPProducts
        string[] skus = new string[DataManager.GetInstance().m_IAPProducts.Count];
        for(int i = 0;i<DataManager.GetInstance().m_IAPProducts.Count;i++)
        {
            skus[i] = DataManager.GetInstance().m_IAPProducts[i].m_strProductName;
        }
        
        // When billing is unsupported, the flow stops here with a message, and no diamond cells
        // are built.
        if(DataManager.GetInstance().m_bCanMakePurchase){
            GoogleIAB.queryInventory(skus);
        }else{
            PopUpBoxHandler.OpenPopUpConfirm(true,this.gameObject,Localization.Get("DeviceNotSupportIAP"),this);
            ShowLoading(false);
        }
    }
    
    /// <summary>
    /// Processes the leftover order at m_iRecoverIdx. Each order ends in a consume whose success
    /// event raises the index and calls this again, until the index passes the list count.
    /// </summary>
    private void StartRecoverPurchase(){

        if(m_iRecoverIdx < m_InventoryList.Count){

            TransactionData tData = m_InventoryList[m_iRecoverIdx];

            // Only the SKU and receipt are copied into the shared transaction, and these are what
            // the upload and consume steps send.
            m_TransactionData.m_strSku = tData.m_strSku;
            m_TransactionData.m_strReceiptData = tData.m_strReceiptData;

            // Purchased orders still need the server upload before they are consumed. Orders in
            // any other state are consumed directly.
            if(TransactionData.TRANSACTION_STATUS.STATUS_NEED_UPLOAD_TO_SERVER.Equals(tData.m_eStatus)){
                doUploadReceipt();
            }else{
                LoadingProgress(0f);
                //call consumeProduct directly
                GoogleIAB.consumeProduct(m_TransactionData.m_strSku);
            }
        }else{
            //pop message fix complete
            ShowLoading(false);
            // Shown once, after every leftover order was consumed, or at once if the list is
            // empty.
            PopUpBoxHandler.OpenPopUpConfirm(true,this.gameObject,Localization.Get("HandleLastShopListSuccess"),this);
        }
        
    }
    
    /// <summary>
    /// The left button of any popup acts on the current step: list steps reload their list, friend
    /// steps either repeat the action or reload when the data was stale, and the coin confirm or
    /// retry buys again.
    /// </summary>
    public override void PopUpBoxLeftButtonCallback(){
        if(ACTION_STATE.ACTION_GET_DIAMOND_SALE_LIST.Equals(m_eActionState)){
            doGetDiamondSaleList();
        }else if(ACTION_STATE.ACTION_GET_GOLD_SALE_LIST.Equals(m_eActionState)){
            doGetGoldSaleList();
        }else if(ACTION_STATE.ACTION_GET_FRIEND_LIST.Equals(m_eActionState)){
            doGetFriendList();  
        } else if (ACTION_STATE.ACTION_FRIEND_GET.Equals(m_eActionState)){
            // The same pattern holds for all four friend actions: a stale-data reply reloads the
            // list, and any other retry repeats the same action on the same cell.
            if(m_bFriendNeedRefresh == true)
            {
                doGetFriendList();  
            }
            else
            {
                doGainEnergy();
            }       
        } else if (ACTION_STATE.ACTION_FRIEND_SEND.Equals(m_eActionState)){
            if(m_bFriendNeedRefresh == true)
            {
                doGetFriendList();  
            }
            else
            {
                doSendEnergy();
            }
        } else if (ACTION_STATE.ACTION_FRIEND_HELP.Equals(m_eActionState)){
            if(m_bFriendNeedRefresh == true)
            {
                doGetFriendList();  
            }
            else
            {
                doHelpAsk();
            }
        } else if (ACTION_STATE.ACTION_FRIEND_REQUEST.Equals(m_eActionState)){
            if(m_bFriendNeedRefresh == true)
            {
                doGetFriendList();  
            }
            else
            {
                doAskHelp();
            }
        }
        else if(ACTION_STATE.ACTION_BUY_COIN_SHOW.Equals(m_eActionState)
            || ACTION_STATE.ACTION_BUY_COIN.Equals(m_eActionState)){
            //buy coin
            //do buy gold
            doBuyCoin(m_strBuyProductName);
          
        }else if(ACTION_STATE.ACTION_UPLOAD_RECEIPT.Equals(m_eActionState)){
            doUploadReceipt();
        }else if(ACTION_STATE.ACTION_LESS_DIAMOND.Equals(m_eActionState)){
            // From the not-enough-diamonds box, this opens the diamond store through the
            // DiamondController object when it exists, and it closes this popup in any case.
            GameObject go = GameObject.Find("DiamondController");
            if(go != null)
            {
                ItemCountController itemController = go.GetComponent<ItemCountController>();
                if(itemController != null)
                    itemController.GoToDiamondStore();
            }

            GameObject.Destroy(this.gameObject);
        }else if(ACTION_STATE.ACTION_CHECK_RECOVER_PURCHASE.Equals(m_eActionState)){
            // The player agreed to process leftover orders, so the first order starts from index
            // 0.
            m_bIsRecovering = true;
            m_iRecoverIdx = 0;
            StartRecoverPurchase();
        }
    }

    /// <summary>
    /// Declining or closing a box ends recovery. A later successful consume then shows the normal
    /// success message.
    /// </summary>
    public override void PopUpBoxRightButtonCallback()
    {
        if(m_bIsRecovering)
        {
            m_bIsRecovering = false;
        }
    }

    public override void PopUpBoxCenterButtonCallback(){
        if(m_bIsRecovering)
        {
            m_bIsRecovering = false;
        }
    }
    
    // Event Listener of the button on the scrollView grid (which is a single store cell)
    public void CellOnClick(int idx){
        // For gold, a tap only opens a confirm box. The purchase itself starts from the left
        // button through ACTION_BUY_COIN_SHOW.
        if(POPUPTYPE.TYPE_STORE_COIN.Equals(m_eType)){
            m_eActionState = ACTION_STATE.ACTION_BUY_COIN_SHOW;
            string strMsg = Localization.Get("MsgBoxBuyCoin");
            GoldProduct data = DataManager.GetInstance().m_GoldProducts[idx];
            m_strBuyProductName = data.m_strName;
            // The message shows the diamond cost and the total coins. For example, 1000 coins with
            // a 200 bonus shows 1200.
            strMsg = string.Format(strMsg,data.m_iDiamondNeed,(data.m_iCoinCount+data.m_iBouns));
            PopUpBoxHandler.OpenPopUpDecisionBox(true,this.gameObject,strMsg,this);//popupbox parameter
        }
        else if(POPUPTYPE.TYPE_STORE_DIAMOND.Equals(m_eType)){
            // For diamonds, the purchase goes straight to the store. Its result arrives through
            // the purchase events, not through this state.
            m_eActionState = ACTION_STATE.ACTION_BUY_DIAMOND_THROUGH_STORE;

            if(DataManager.GetInstance().m_bCanMakePurchase){
                LoadingProgress(0f);
                m_strBuyProductName =  DataManager.GetInstance().m_IAPProducts[idx].m_strProductName;
                // Each purchase is given a new GUID string as its second argument.
                GoogleIAB.purchaseProduct( m_strBuyProductName, System.Guid.NewGuid().ToString());
            }else{
                PopUpBoxHandler.OpenPopUpConfirm(true,this.gameObject,"Unknown Error",this);
            }
        }
    }
    
    /// <summary>
    /// Remembers the tapped cell and starts the request that matches its current action value. A
    /// value that matches none of the four states starts nothing.
    /// </summary>
    public void FriendCellOnClick(FriendObjScript script)
    {
        m_TouchFriendScript = script;
        if(m_TouchFriendScript != null)
        {
            // The action value is stored as an int and cast to FriendObjScript.FRIEND_STATE for
            // comparison.
            if(FriendObjScript.FRIEND_STATE.STATE_GET.Equals((FriendObjScript.FRIEND_STATE)script.MyFriendData.m_iAction))
            {
                doGainEnergy();
            }
            else if(FriendObjScript.FRIEND_STATE.STATE_SEND.Equals((FriendObjScript.FRIEND_STATE)script.MyFriendData.m_iAction))
            {
                doSendEnergy();
            }
            else if(FriendObjScript.FRIEND_STATE.STATE_REQUEST.Equals((FriendObjScript.FRIEND_STATE)script.MyFriendData.m_iAction))
            {
                doAskHelp();
            }
            else if(FriendObjScript.FRIEND_STATE.STATE_HELP.Equals((FriendObjScript.FRIEND_STATE)script.MyFriendData.m_iAction))
            {
                doHelpAsk();
            }
        }
    }

    /// <summary>
    /// Each of these four friend requests sets its own step and sends the origin code and the
    /// tapped friend's id, so m_TouchFriendScript must not be null when they run.
    /// </summary>
    private void doSendEnergy()
    {
        LoadingProgress(0f);
        m_eActionState = ACTION_STATE.ACTION_FRIEND_SEND;
        doSendEnergyTask(new ApiTaskHelper.CallbackDelegate(onFriendActionDone), new DataManager.DataCallbackDelegate(DataManager.GetInstance().onFriendActionDone), DataManager.GetInstance().m_strRedirectURL, DataManager.GetInstance().m_strRedirectPort, DataManager.GetInstance().m_strFENTATRAToken, m_iFriendComeFrom.ToString(), m_TouchFriendScript.MyFriendData.m_iId.ToString());
    }

    private void doGainEnergy()
    {
        LoadingProgress(0f);
        m_eActionState = ACTION_STATE.ACTION_FRIEND_GET;
        doGainEnergyTask(new ApiTaskHelper.CallbackDelegate(onFriendActionDone), new DataManager.DataCallbackDelegate(DataManager.GetInstance().onFriendActionDone), DataManager.GetInstance().m_strRedirectURL, DataManager.GetInstance().m_strRedirectPort, DataManager.GetInstance().m_strFENTATRAToken, m_iFriendComeFrom.ToString(), m_TouchFriendScript.MyFriendData.m_iId.ToString());
    }

    private void doHelpAsk()
    {
        LoadingProgress(0f);
        m_eActionState = ACTION_STATE.ACTION_FRIEND_HELP;
        doHelpAskTask(new ApiTaskHelper.CallbackDelegate(onFriendActionDone), new DataManager.DataCallbackDelegate(DataManager.GetInstance().onFriendActionDone), DataManager.GetInstance().m_strRedirectURL, DataManager.GetInstance().m_strRedirectPort, DataManager.GetInstance().m_strFENTATRAToken, m_iFriendComeFrom.ToString(), m_TouchFriendScript.MyFriendData.m_iId.ToString());
    }

    private void doAskHelp()
    {
        LoadingProgress(0f);
        m_eActionState = ACTION_STATE.ACTION_FRIEND_REQUEST;
        doAskHelpTask(new ApiTaskHelper.CallbackDelegate(onFriendActionDone), new DataManager.DataCallbackDelegate(DataManager.GetInstance().onFriendActionDone), DataManager.GetInstance().m_strRedirectURL, DataManager.GetInstance().m_strRedirectPort, DataManager.GetInstance().m_strFENTATRAToken, m_iFriendComeFrom.ToString(), m_TouchFriendScript.MyFriendData.m_iId.ToString());
    }

    /// <summary>
    /// Turns a friend action reply into a code. A "fail" status gives -1000 and a numeric
    /// next_action gives that number, and anything else gives null, which leaves the cell's action
    /// unchanged.
    /// </summary>
    private void onFriendActionDone(ApiTaskHelper.APISTATE eApiStatus, string strResult)
    {
        //check callback information
        object info = null;
        if (ApiTaskHelper.APISTATE.API_STATE_SUCCESS.Equals(eApiStatus))
        {
            //check acknowledgment, means the friend's info is out-of-date
            JsonData json = JsonMapper.ToObject(strResult);
            System.Collections.IDictionary dict = (System.Collections.IDictionary)json;
            // For example, a reply whose status is "fail" yields -1000, and Update then asks to
            // reload the friend list.
            if (dict != null && dict.Contains("status") == true && json["status"].IsString == true && "fail".Equals(json["status"].ToString()))
            {
                info = -1000;//unknown error
            }
            else if (dict != null && dict.Contains("next_action") == true && json["next_action"].IsString == true)
            {
                int next_action = -1;
                // next_action comes as a string. A value like "2" becomes 2, and a value that is
                // not a number leaves info null.
                if (int.TryParse(json["next_action"].ToString(), out next_action))
                {
                    info = next_action;
                }
            }

        }
        HandleApiCallback((int)m_eActionState, eApiStatus, null, info);
    }
    
    /// <summary>
    /// Sends the current transaction's SKU, receipt and transaction id to the server. It is used
    /// after a fresh purchase, for recovered orders that still need uploading, and for retries.
    /// </summary>
    private void doUploadReceipt(){
        m_eActionState = ACTION_STATE.ACTION_UPLOAD_RECEIPT;
        
        LoadingProgress(0.5f);

        string store = "";
        store = "gps";//google play store

        // The server call receives the store code, the receipt token from the purchase and
        // DataManager's platform string.
        doBuyDiamondTask(new ApiTaskHelper.CallbackDelegate (onUpLoadReceiptDone),
                         new DataManager.DataCallbackDelegate(DataManager.GetInstance().onBuyDiamondDone),
                         DataManager.GetInstance().m_strRedirectURL,DataManager.GetInstance().m_strRedirectPort,
                         DataManager.GetInstance().m_strFENTATRAToken,
                         m_TransactionData.m_strSku, 
                         store, 
                         m_TransactionData.m_strReceiptData, 
                         m_TransactionData.m_strTransactionId, 
                         DataManager.GetInstance().m_strPlatform);
    }
    
    /// <summary>
    /// Only the step tag and the API state are passed on. Update's upload branch needs nothing from
    /// the reply body.
    /// </summary>
    private void onUpLoadReceiptDone(ApiTaskHelper.APISTATE eApiStatus,string strResult){
        HandleApiCallback((int)m_eActionState,eApiStatus,null,null);
    }
    

    #region IAP Event Actions from Unity 

    /// <summary>
    /// Billing initialised, so purchases are marked possible and the flow continues to the
    /// inventory query.
    /// </summary>
    private void billingSupportedEvent()
    {
        if (DataManager.IsDebugMode == true)
            Debug.Log("billingSupportedEvent");

        DataManager.GetInstance().m_bCanMakePurchase = true;

        m_eActionState = ACTION_STATE.ACTION_ANDROID_IAB_INIT;
        HandleApiCallback((int)m_eActionState, ApiTaskHelper.APISTATE.API_STATE_SUCCESS, null, null);
    }
    
    /// <summary>
    /// This reports the same step as success so the flow reaches doGetIAPProudctList, which shows
    /// the not-supported message because the flag is now false.
    /// </summary>
    private void billingNotSupportedEvent(string error)
    {
        if (DataManager.IsDebugMode == true)
            Debug.Log("billingNotSupportedEvent: " + error);

        DataManager.GetInstance().m_bCanMakePurchase = false;

        m_eActionState = ACTION_STATE.ACTION_ANDROID_IAB_INIT;
        HandleApiCallback((int)m_eActionState, ApiTaskHelper.APISTATE.API_STATE_SUCCESS, null, null);
    }
    
    /// <summary>
    /// Rebuilds m_InventoryList from the store's unconsumed purchases, then reports the
    /// product-list step so the diamond cells get built.
    /// </summary>
    private void queryInventorySucceededEvent(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
    {
        if (DataManager.IsDebugMode == true)
            Debug.Log(string.Format("queryInventorySucceededEvent. total purchases: {0}, total skus: {1}", purchases.Count, skus.Count));

        m_InventoryList.Clear();

        for (int i = 0; i < purchases.Count; ++i)
        {
            TransactionData tData = new TransactionData();
            // Purchased orders still need the server upload before they are consumed. Every other
            // state is marked for a direct consume.
            if(GooglePurchase.GooglePurchaseState.Purchased.Equals(purchases[i].purchaseState))
            {
                //need to upload to server
                tData.m_eStatus = TransactionData.TRANSACTION_STATUS.STATUS_NEED_UPLOAD_TO_SERVER;
            }
            else
            {
                tData.m_eStatus = TransactionData.TRANSACTION_STATUS.STATUS_NEED_CONSUME;
            }

            // The purchase token serves as the receipt sent to the server.
            tData.m_strReceiptData = purchases[i].purchaseToken;
            tData.m_strSku = purchases[i].productId;
            m_InventoryList.Add(tData);
        }

        m_eActionState = ACTION_STATE.ACTION_GET_IAP_PRODUCT_LIST;
        HandleApiCallback((int)m_eActionState, ApiTaskHelper.APISTATE.API_STATE_SUCCESS, null, null);
    }
    
    /// <summary>
    /// A failed query is reported as IAP failure code -1 with the error text, so Update shows it
    /// and no diamond cells are built.
    /// </summary>
    private void queryInventoryFailedEvent(string error)
    {
        if (DataManager.IsDebugMode == true)
            Debug.Log("queryInventoryFailedEvent: " + error);

        m_eActionState = ACTION_STATE.ACTION_IAP_CALLBACK;
        HandleApiCallback((int)m_eActionState, ApiTaskHelper.APISTATE.API_STATE_SUCCESS, error, -1);
    }
    
    /// <summary>
    /// Stores the new purchase in the shared transaction and reports code 0, which makes Update
    /// upload the receipt.
    /// </summary>
    private void purchaseSucceededEvent(GooglePurchase purchase)
    {
        if (DataManager.IsDebugMode == true)
            Debug.Log("purchaseSucceededEvent: " + purchase);

        m_TransactionData.Clear();
        m_TransactionData.m_strSku = purchase.productId;
        // The transaction id is sent empty, and the server receives only the token as proof.
        m_TransactionData.m_strTransactionId = string.Empty;
        m_TransactionData.m_strReceiptData = purchase.purchaseToken;

        //Handle API Callback
        m_eActionState = ACTION_STATE.ACTION_IAP_CALLBACK;
        HandleApiCallback((int)m_eActionState, ApiTaskHelper.APISTATE.API_STATE_SUCCESS, null, 0);

    }
    
    /// <summary>
    /// Failures are reported as code -1 with the error text, except response -1005, which only
    /// hides the loading display and shows no message.
    /// </summary>
    private void purchaseFailedEvent(string error, int response)
    {
        if (DataManager.IsDebugMode == true)
            Debug.Log("purchaseFailedEvent: " + error + ", response: " + response);

        // -1005: user cancelled
        if(response != -1005)
        {
            m_eActionState = ACTION_STATE.ACTION_IAP_CALLBACK;
            HandleApiCallback((int)m_eActionState, ApiTaskHelper.APISTATE.API_STATE_SUCCESS, error, -1);
        }
        else
        {
            ShowLoading(false);
        }

    }
    
    /// <summary>
    /// Code 1 makes Update grant the diamonds and either show success or continue recovery.
    /// </summary>
    private void consumePurchaseSucceededEvent(GooglePurchase purchase)
    {
        if (DataManager.IsDebugMode == true)
            Debug.Log("consumePurchaseSucceededEvent: " + purchase);

        //Handle API Callback
        m_eActionState = ACTION_STATE.ACTION_IAP_CALLBACK;
        HandleApiCallback((int)m_eActionState, ApiTaskHelper.APISTATE.API_STATE_SUCCESS, null, 1);
    }
    
    /// <summary>
    /// Code -1 makes Update show the error. The purchase stays unconsumed, so the next inventory
    /// query lists it again for recovery.
    /// </summary>
    private void consumePurchaseFailedEvent(string error)
    {
        if (DataManager.IsDebugMode == true)
            Debug.Log("consumePurchaseFailedEvent: " + error);

        //Handle API Callback
        m_eActionState = ACTION_STATE.ACTION_IAP_CALLBACK;
        HandleApiCallback((int)m_eActionState, ApiTaskHelper.APISTATE.API_STATE_SUCCESS, error, -1);
    }
    #endregion
}
