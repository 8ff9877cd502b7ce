/*
 * Shows the height object at start only in the development environment; otherwise its state is
 * left unchanged.
 */
using UnityEngine;

using BradazaImplementationFramework;
public class TmpScript : MonoBehaviour
{
    public GameObject HeightObject;
    void Start()
    {
        if (BradazaAppManager.IsDevelopmentEnviornment)
        {
            HeightObject.gameObject.SetActive(true);
        }
    }
    void Update()
    {

    }
}
