/*
 * Shows the next pooled message as a modal box. showMenu hides every template, takes one
 * MessageData from the menu manager's pool and activates the template whose GameObject name equals
 * the message id, filling in its text. With no message, or no matching template, it calls GoBack
 * so the menu closes instead of staying empty.
 */
using UnityEngine;

public class MessageBox : MenuBase
{
    [SerializeField]
    private MessageTemplate[] templates;

    public override bool isBlocked
    {
        get
        {
            return true;
        }
    }
    public override void showMenu(object data = null)
    {
        hideAllTemplate();
        MessageData message = SESSION.menuManager.GetMessageFromPool();
        if (message == null)
        {
            goBackButton();
            return;
        }
        string messageId = message.id;
        MessageTemplate messageTemplate = findTemplateByName(messageId);
        if (messageTemplate)
        {
            messageTemplate.gameObject.SetActive(true);
            messageTemplate.SetText(message.text);
        }
        else
        {
            goBackButton();
        }
    }

    public void goBackButton()
    {
        SESSION.menuManager.GoBack();
    }

    /// <summary>
    /// Linear search by GameObject name; returns null when nothing matches.
    /// </summary>
    private MessageTemplate findTemplateByName(string name)
    {
        foreach (MessageTemplate mt in templates)
        {
            if (mt.gameObject.name == name)
            {
                return mt;
            }
        }
        return null;
    }

    private void hideAllTemplate()
    {
        foreach (MessageTemplate mt in templates)
        {
            mt.gameObject.SetActive(false);
        }
    }

}
