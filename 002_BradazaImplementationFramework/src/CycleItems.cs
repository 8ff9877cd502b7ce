/*
 * Shows one GameObject from Figures at a time and steps through them with next and previous
 * buttons, wrapping at both ends. Start hides all figures and shows the first; each step hides the
 * current one, moves the index, shows the new one and calls Reset on the TouchCamera found at
 * Start.
 */
using UnityEngine;

using UnityEngine.UI;



public class CycleItems : MonoBehaviour

{

    public GameObject[] Figures;

    int FigureIndex;

    public Button ButtonNext;

    public Button ButtonPrevious;

    TouchCamera touchCamera;



    // Use this for initialization

    void Start()

    {

        touchCamera = FindObjectOfType<TouchCamera>();

        if (touchCamera == null)

            Debug.LogError("Please add a touch camera script to the main camera");

        ButtonNext.onClick.AddListener(Next);

        ButtonPrevious.onClick.AddListener(Previous);

        foreach (GameObject gameObject in Figures)

        {

            gameObject.SetActive(false);

        }

        Figures[FigureIndex].SetActive(true);

    }



    void Next()

    {

        Figures[FigureIndex].SetActive(false);

        FigureIndex++;

        // With three figures, index 2 steps to 3 and wraps to 0; Previous takes 0 to -1 and wraps
        // to 2.
        if (FigureIndex > Figures.Length - 1)

        {

            FigureIndex = 0;

        }

        Figures[FigureIndex].SetActive(true);

        touchCamera.Reset();

    }



    void Previous()

    {

        Figures[FigureIndex].SetActive(false);

        FigureIndex--;

        if (FigureIndex < 0)

        {

            FigureIndex = Figures.Length - 1;

        }

        Figures[FigureIndex].SetActive(true);

        touchCamera.Reset();

    }

}
