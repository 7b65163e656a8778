/*
 * Side message box that slides in from above. showMenu takes the next pooled message, activates
 * the template whose GameObject name equals its id and starts showAnim. hideMenu plays hideAnim,
 * which deactivates the object at its end. Without a matching template, only a log line is
 * written.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SideMessageBox : MenuBase
{
    [SerializeField]
    private MessageTemplate[] templates;

    private void Start()
    {
        // Starts hidden with all templates off.
        gameObject.SetActive(false);
        hideAllTemplate();
    }

    public override void showMenu(object data = null)
    {
        hideAllTemplate();
        MessageData message = SESSION.menuManager.GetMessageFromPool();
        string messageId = message.id;
        MessageTemplate messageTemplate = findTemplateByName(messageId);
        if (messageTemplate)
        {
            gameObject.SetActive(true);
            // Stopping coroutines first ends any slide still running before the new one begins.
            StopAllCoroutines();
            StartCoroutine("showAnim");
            messageTemplate.gameObject.SetActive(true);
            messageTemplate.SetText(message.text);
        }
        else
        {
            App.log("Message template " + messageId + " does not exist");
        }
    }

    public override void hideMenu()
    {
        // Unity cannot start a coroutine on an inactive object, so hiding is skipped when the box
        // is already hidden.
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(hideAnim());
        }
    }

    private IEnumerator hideAnim()
    {
        // Moves y from -18 up by 10 per frame (-18, -8, ... 92), twelve frames, then deactivates
        // the object.
        float current = -18.0f;
        float end = 100.0f;
        while (current < end)
        {
            Vector3 pos = gameObject.GetComponent<RectTransform>().anchoredPosition;
            gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector3(pos.x, current, 0.0f);
            yield return null;
            current += 10.0f;
        }
        gameObject.SetActive(false);
    }
    
    private IEnumerator showAnim()
	{
        Vector3 pos = gameObject.GetComponent<RectTransform>().anchoredPosition;
        // Moves y from 100 down by 10 per frame to -10, twelve frames, then snaps exactly to -18.
        float current = 100.0f;
        float end = -18.0f;
        while (current > end)
        {
            pos = gameObject.GetComponent<RectTransform>().anchoredPosition;
            gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector3(pos.x, current, 0.0f);
            yield return null;
            current -= 10.0f;
        }
        gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector3(pos.x, end, 0.0f);
    }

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
