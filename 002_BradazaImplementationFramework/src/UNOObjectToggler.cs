/*
 * Keeps one GameObject from a list shown at a time. Next and Previous hide the current entry, move
 * currentObjectId with wrap-around, and show the new one. ActivateArrayId jumps straight to an
 * index, and Start can optionally hide all entries except currentObjectId.
 */
using System.Collections.Generic;
using UnityEngine;


public class UNOObjectToggler : MonoBehaviour
{


    [System.Serializable]
    public class objectData
    {
        public GameObject gameobject;
    }

    public bool startWithOneActive;
    public int currentObjectId;
    public List<objectData> objectList;
    // Use this for initialization
    void Start()
    {
        if (startWithOneActive == true)
        {
            for (int i = 0; i < objectList.Count; i++)
            {
                objectList[i].gameobject.SetActive(false);
            }
            // Requires currentObjectId to be a valid index and every entry's gameobject to be set.
            objectList[currentObjectId].gameobject.SetActive(true);
        }
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void Next()
    {
        GameObject tempObject = objectList[currentObjectId].gameobject;
        if(tempObject != null)
        {
            tempObject.SetActive(false);
        }
        // With 4 entries, id 3 wraps to 0.
        if (currentObjectId >= objectList.Count - 1)
        {
            currentObjectId = 0;
        }
        else
        {
            currentObjectId++;
        }
        tempObject = objectList[currentObjectId].gameobject;
        if (tempObject != null)
        {
            tempObject.SetActive(true);
        }
    }

    public void Previous()
    {
        GameObject tempObject = objectList[currentObjectId].gameobject;
        if (tempObject != null)
        {
            tempObject.SetActive(false);
        }
        // Id 0 wraps to the last index, Count - 1.
        if (currentObjectId <= 0)
        {
            currentObjectId = objectList.Count - 1;
        }
        else
        {
            currentObjectId--;
        }
        tempObject = objectList[currentObjectId].gameobject;
        if (tempObject != null)
        {
            tempObject.SetActive(true);
        }
    }
    /// <summary>
    /// currentObjectId is not updated here, so a later Next or Previous steps from the earlier
    /// index.
    /// </summary>
    public void ActivateArrayId(int number)
    {
        for (int i = 0; i < objectList.Count; i++)
        {
            objectList[i].gameobject.SetActive(false);
        }
        objectList[number].gameobject.SetActive(true);
    }
}
