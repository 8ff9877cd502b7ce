using UnityEngine;
using UnityEngine.UI;
using BradazaImplementationFramework;
using Bradaza.Asset;
#if MORPH_EXPERIENCES
using MorphExperiences;
#endif

/// <summary>
/// The export screen: entering it exports the current avatar's mesh with the core's OBJ exporter to
/// persistentDataPath/export-&lt;date&gt;.obj (LastExportPath), with the in-progress panel up, then goes
/// back to the edit screen (as the desktop's export control did on its OnExportDone).
/// </summary>
public class DesktopExportView : ViewBase, IExport
{
    public GameObject ExportingInProgressPanel;
    public string LastExportPath { get; private set; }

    public void ShowPanel()
    {
        ExportingInProgressPanel.SetActive(true);
        LastExportPath = System.IO.Path.Combine(Application.persistentDataPath, "export-" + System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".obj");
        Bradaza.FileFormats.ObjFile.Export(LastExportPath, BradazaAppManager.GetCurrentAvatarItemGameObject());
        WaitControl.WaitAFrame(() => StateControl.CurrentAppState = AppStateControl.AppState.EditAvatar);
    }
    public void UnShowPanel()
    {
        ExportingInProgressPanel.SetActive(false);
    }
    void Start()
    {
    }

	void Update ()
	{
		
	}
}
