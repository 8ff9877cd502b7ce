using UnityEngine;
using UnityEngine.UI;
using BradazaImplementationFramework;
using Bradaza.Asset;
#if MORPH_EXPERIENCES
using MorphExperiences;
#endif

public class DesktopExportView : ViewBase, IExport
{
    public void ShowPanel()
    {
    }
    public void UnShowPanel()
    {
    }
    void Start()
    {
    }

	void Update ()
	{
		
	}
}
