using UnityEngine;
using UnityEngine.UI;
using BradazaImplementationFramework;
using System;
using Bradaza.Asset;
#if MORPH_EXPERIENCES
using MorphExperiences;
#endif

[Serializable]
public class DesktopUIItemSelection
{
    public string ID = "None";
	public string name;
	public GameObject MainParent;
	public GameObject Selected;
	public Sprite Icon;
	public Button SelectionButton;
	public ButtonTouchControl btc;
    public Image image;
    public bool isDownloaded;
    public Image downloadImage;
    public GameObject itemBadge;
}
