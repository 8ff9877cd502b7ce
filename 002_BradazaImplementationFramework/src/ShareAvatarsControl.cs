/*
 * Declares a MonoBehaviour whose Start and Update hooks do no work.
 */
using UnityEngine;
using BradazaImplementationFramework;
using Bradaza;

public class ShareAvatarsControl : MonoBehaviour
{
    void Start ()
    {

    }

    void Update ()
    {

    }
}
