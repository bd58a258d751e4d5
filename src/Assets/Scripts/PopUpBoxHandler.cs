/*
 * Shows one modal pop-up box at a time by loading the PopUpBox prefab from Resources and setting
 * it up by type. Each public opener first removes every box tagged PopUpBox, then, when open is
 * true, adds a new box under the given parent through OpenPopUpBox. The type chooses the message
 * source and the button label keys, and the callback object receives the button presses. Calling
 * an opener with open set to false only closes the boxes already shown.
 */
using UnityEngine;

public class PopUpBoxHandler
{
    public enum PopUpType
    {
        TYPE_RETRY,
        TYPE_CONFIRM_CANCEL,
        TYPE_CONFIRM,
        TYPE_STORE,
        TYPE_GUEST_LOGIN_1,
        TYPE_GUEST_LOGIN_2,
        TYPE_NOT_FB,
    }

    public static void OpenRetryMessageBox(bool open, GameObject parent = null, string message=null, IPopUpBoxCallback calFunc = null)
    {
        CloseAllPopUpBox();

        if (open)
        {
            OpenPopUpBox(PopUpType.TYPE_RETRY, parent, message, calFunc);
        }
    }

    public static void OpenPopUpDecisionBox(bool open, GameObject parent = null, string message = null, IPopUpBoxCallback calFunc = null)
    {
        CloseAllPopUpBox();

        if (open)
        {
            OpenPopUpBox(PopUpType.TYPE_CONFIRM_CANCEL, parent, message, calFunc);
        }
    }

    public static void OpenPopUpNotFBBox(bool open, GameObject parent = null, string message = null, IPopUpBoxCallback calFunc = null)
    {
        CloseAllPopUpBox();

        if (open)
        {
            OpenPopUpBox(PopUpType.TYPE_NOT_FB, parent, message, calFunc);
        }
    }

    /// <summary>
    /// Passes no message, so this opener suits the types whose text comes from a Localization key
    /// inside OpenPopUpBox.
    /// </summary>
    public static void OpenPopUpTypeBox(bool open, PopUpType type, GameObject parent = null, IPopUpBoxCallback calFunc = null)
    {
        CloseAllPopUpBox();

        if (open)
        {
            OpenPopUpBox(type, parent, null, calFunc);
        }
    }

    public static void OpenPopUpConfirm(bool open, GameObject parent = null, string message = null, IPopUpBoxCallback calFunc = null)
    {
        CloseAllPopUpBox();

        if (open)
        {
            OpenPopUpBox(PopUpType.TYPE_CONFIRM, parent, message, calFunc);
        }
    }

    public static void OpenGoToStore(bool open, GameObject parent = null, IPopUpBoxCallback calFunc = null)
    {
        CloseAllPopUpBox();
        if (open)
        {
            OpenPopUpBox(PopUpType.TYPE_STORE, parent, null, calFunc);
        }
    }

    /// <summary>
    /// FindGameObjectsWithTag returns only active objects. Object.Destroy is deferred until the end
    /// of the current frame, so a box closed here is still present during the rest of the frame in
    /// which a new one is added.
    /// </summary>
    public static void CloseAllPopUpBox()
    {
        GameObject[] popUpBoxes = GameObject.FindGameObjectsWithTag("PopUpBox");
        if (popUpBoxes != null && popUpBoxes.Length > 0)
        {
            for (int i = 0; i < popUpBoxes.Length; i++)
            {
                Object.Destroy(popUpBoxes[i]);
            }
        }
    }

    /// <summary>
    /// Loads the prefab again on every call and attaches it with NGUITools.AddChild. If the new
    /// object lacks a PopUpBoxScript, it stays in the scene without any configuration.
    /// </summary>
    private static void OpenPopUpBox(PopUpType type, GameObject parent, string message, IPopUpBoxCallback calFunc)
    {
        GameObject popUpBoxObj = NGUITools.AddChild(parent, (GameObject)Resources.Load("PopUpBox", typeof(GameObject)));
       
        if(popUpBoxObj == null)
        {
            return;
        }

        PopUpBoxScript popUpBox = popUpBoxObj.GetComponent<PopUpBoxScript>();
        if (popUpBox != null)
        {
            // Retry and confirm-cancel get the same two-button setup and differ only in the type
            // passed to the box. Store, the guest-login types and not-FB ignore the message
            // argument and use fixed Localization keys instead.
            if (PopUpType.TYPE_RETRY.Equals(type))
            {
                popUpBox.SetUpDecisionBox(type, message, "choose_ok", "cancel_green", calFunc);
            }
            else if (PopUpType.TYPE_CONFIRM_CANCEL.Equals(type))
            {
                popUpBox.SetUpDecisionBox(type, message, "choose_ok", "cancel_green", calFunc);
            }
            else if (PopUpType.TYPE_STORE.Equals(type))
            {
                popUpBox.SetUpConfirmBox(type, Localization.Get("NeedUpdateMsg"), "choose_ok", calFunc);
            }
            else if (PopUpType.TYPE_CONFIRM.Equals(type))
            {
                popUpBox.SetUpConfirmBox(type, message, "choose_ok", calFunc);
            }
            else if (PopUpType.TYPE_GUEST_LOGIN_1.Equals(type))
            {
                popUpBox.SetUpDecisionBox(type, Localization.Get("GuestLogin1"), "choose_fb", "guest_confirm_login", calFunc);
            }
            else if (PopUpType.TYPE_GUEST_LOGIN_2.Equals(type))
            {
                popUpBox.SetUpDecisionBox(type, Localization.Get("GuestLogin2"), "cancel_green", "choose_ok", calFunc);
            }
            else if (PopUpType.TYPE_NOT_FB.Equals(type))
            {
                popUpBox.SetUpDecisionBox(type, Localization.Get("FriendFBNotLoginMsg"), "choose_fb", "cancel_green", calFunc);
            }
        }
    }
}
