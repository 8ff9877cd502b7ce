/*
 * Manages UI panels held as direct children. FindPanels fills panels from children carrying
 * UNOui_Panel, and FindSubPanels fills subPanels from children carrying this manager. Panels are
 * switched by sending "PanelOn" or "PanelOff" messages to their GameObjects. AllPanelsOff runs a
 * coroutine that turns off every non-ignored panel except panelInQueue, one at a time. It then
 * waits for the queued panel to report on and makes it currentPanel. During this, CR_Transitioning
 * is set on this manager and every parent manager, which blocks further AllPanelsOff calls.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


[System.Serializable]
[AddComponentMenu("UNOtools/UI/UNOui Manager")]
public class UNOui_ManagerOld : MonoBehaviour {
    [System.Serializable]
	public class panelData
	{
		public GameObject panel;
	}
    public bool feedHighlighter;
    public GameObject highlighter;

    public List<panelData> panels = new List<panelData>();
    public List<subPanelData> subPanels = new List<subPanelData>();
    [System.Serializable]
    public class subPanelData
    {
        public GameObject subPanel;
    }
    public GameObject panelInQueue;
    public GameObject currentPanel;
    public bool useStartingPanel;
    public int startingPanel;
    public GameObject title;
    public GameObject backButton;
    public bool CR_Transitioning = false;
    public float lastUnreadyTime = 1f;

	// Use this for initialization
	void Start()
    {
        FindPanels();
        StartCoroutine(IE_Start());
	}
    private IEnumerator IE_Start()
    {
        // startingPanel must be a valid index into panels, which FindPanels filled in Start.
        yield return new WaitForSeconds(2f);
        if (useStartingPanel)
        {
            // DontRequireReceiver avoids an error when no component on the panel handles the
            // message.
            panels[startingPanel].panel.SendMessage("PanelOn", SendMessageOptions.DontRequireReceiver);
        }
        yield return null;
    }
	// Update is called once per frame
	void Update () {
    }

    public void PanelOn(int panelId)
    {
        panels[panelId].panel.SendMessage("PanelOn", SendMessageOptions.DontRequireReceiver);
    }
    public void AllPanelsOff()
    {
        if (CR_Transitioning == false)
        {
            StartCoroutine(IE_AllPanelsOff());
        }
        else
        {
            Debug.LogWarning("should not be allowing this");
        }
    }
    public IEnumerator IE_AllPanelsOff()
    {
        CR_Transitioning = true;
        // GetComponentsInParent includes this object, so this manager and all its ancestors are
        // flagged.
        UNOui_ManagerOld[] uiManagers = GetComponentsInParent<UNOui_ManagerOld>();
        foreach (UNOui_ManagerOld manager in uiManagers)
        {
            manager.CR_Transitioning = true;
        }
        for (int i = 0; i < panels.Count; i++)
        {
            if (panels[i].panel != panelInQueue)
            {
                // Each entry must carry UNOui_Panel, which FindPanels ensures when it builds the
                // list.
                UNOui_Panel panelComp = panels[i].panel.GetComponent<UNOui_Panel>();
                if (panelComp.ignorePanel == false)
                {
                    if (panelComp.on == true || panelComp.on == true)
                    {
                        panelComp.SendMessage("PanelOff", SendMessageOptions.DontRequireReceiver);
                        // Waits frame by frame until the panel sets on to false. A panel that
                        // never does keeps the coroutine waiting and CR_Transitioning set.
                        while (panelComp.on == true)
                        {
                            yield return null;
                        }
                    }
                }
            }    
        }
        // No PanelOn is sent here. The queued panel must be turned on elsewhere, and this only
        // waits for it and then clears the queue.
        if(panelInQueue != null)
        {
            currentPanel = panelInQueue;
            UNOui_Panel panelComp = currentPanel.GetComponent<UNOui_Panel>();

            while (panelComp.on == false)
            {
                yield return null;
            }
            panelInQueue = null;
        }
        CR_Transitioning = false;
        foreach (UNOui_ManagerOld manager in uiManagers)
        {
            manager.CR_Transitioning = false;
        }
    }
    public void PanelOff(int panelId)
    {
        panels[panelId].panel.SendMessage("PanelOff", SendMessageOptions.DontRequireReceiver);
    }
    public IEnumerator IE_BeginPanel(int panelId)
    {
        yield return null;
    }

    /// <summary>
    /// Reuses existing entries in child order, appends new ones and trims extras. For example, 5
    /// entries and 3 panel children overwrite the first 3 and RemoveRange(3, 2) drops the rest.
    /// </summary>
    public void FindPanels()
    {
        List<GameObject> allChildNodes = new List<GameObject>();
        for (int i = 0; i < this.transform.childCount; i++)
        {
            Transform childItem = this.transform.GetChild(i);
            if(childItem.GetComponent<UNOui_Panel>() != null)
            {
                allChildNodes.Add(childItem.gameObject);
            }
        }
        for (int i = 0; i < allChildNodes.Count; i++)
        {
            GameObject child = allChildNodes[i].gameObject;
            if (panels.Count > i)
            {
                panels[i].panel = child;
            }
            else
            {
                panelData tempData = new panelData();
                tempData.panel = child;
                panels.Insert(i, tempData);
            }
        }
        int leftOver = panels.Count - allChildNodes.Count;
        panels.RemoveRange(allChildNodes.Count, leftOver);
    }
    /// <summary>
    /// Refreshes this manager and each direct sub-manager. Deeper sub-managers are not refreshed,
    /// because FindAllPanels is not called recursively.
    /// </summary>
    public void FindAllPanels()
    {
        FindPanels();
        FindSubPanels();
        if(subPanels.Count > 0)
        {
            for(int i = 0; i < subPanels.Count; i++)
            {
                subPanels[i].subPanel.GetComponent<UNOui_ManagerOld>().FindPanels();
                subPanels[i].subPanel.GetComponent<UNOui_ManagerOld>().FindSubPanels();
            }
        }
    }
    /// <summary>
    /// Uses the same reuse, append and trim pattern as FindPanels, but for child objects that carry
    /// UNOui_ManagerOld.
    /// </summary>
    public void FindSubPanels()
    {
        List<GameObject> allChildNodes = new List<GameObject>();
        for (int i = 0; i < this.transform.childCount; i++)
        {
            Transform childItem = this.transform.GetChild(i);
            if (childItem.GetComponent<UNOui_ManagerOld>() != null)
            {
                allChildNodes.Add(childItem.gameObject);
            }
        }
        Debug.Log("Found " + allChildNodes.Count + " \"UNO uiManagers\" gameobjects");
        for (int i = 0; i < allChildNodes.Count; i++)
        {
            GameObject child = allChildNodes[i].gameObject;
            if (subPanels.Count > i)
            {
                subPanels[i].subPanel = child;
            }
            else
            {
                subPanelData tempData = new subPanelData();
                tempData.subPanel = child;
                subPanels.Insert(i, tempData);
            }
        }
        int leftOver = subPanels.Count - allChildNodes.Count;
        subPanels.RemoveRange(allChildNodes.Count, leftOver);
    }
}
