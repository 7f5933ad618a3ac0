/*
 * Gives a MessageWindow component the shared window animation and forwards Message to it, which
 * works only after Awake has found that component.
 */
using UnityEngine;
using ObvoTo.UI;
using UnityEngine.UI;

[RequireComponent(typeof(MessageWindow))]
class ORMessageWindow : ORWindow
{
    private MessageWindow messageWindow;

    public string Message
    {
        set { messageWindow.Message = value; }
    }

    protected override void Awake()
    {
        base.Awake();
        messageWindow = GetComponent<MessageWindow>();
    }
}
