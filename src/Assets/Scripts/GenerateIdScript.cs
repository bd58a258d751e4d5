/*
 * Holds a string ID on a Unity component, read and written through the ID property with no checks.
 */
using ProtocolBase;
using Facebook.MiniJSON;
using UnityEngine;
using LitJson;

public class GenerateIdScript : MonoBehaviour
{
    private string m_strId;

    public string ID
    {
        get
        {
            return m_strId;
        }
        set
        {
            m_strId = value;
        }
    }
}
