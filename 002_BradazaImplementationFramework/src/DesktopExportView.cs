using UnityEngine;
using UnityEngine.UI;
using BradazaImplementationFramework;
using Bradaza.Asset;
using Bradaza.FileFormats.MCSExporter;
#if MORPH_EXPERIENCES
using MorphExperiences;
#endif

/// <summary>
/// The export control: exports the current avatar, worn items included, with the core's figure export
/// (MCSExportControl.RunAllExport, by the export definition StreamingAssets/ExportDefinitionFile) through
/// the exporter program at ExporterPath to persistentDataPath/Exports/export-&lt;date&gt;.fbx
/// (LastExportPath), with the in-progress panel up until the export is complete; then raises
/// OnExportDone (and the export screen goes back to the edit screen). Enabling the desktop's
/// ExportControl object, which holds it, starts the export of the avatar being edited.
/// </summary>
public class DesktopExportView : ViewBase, IExport
{
    public delegate void ExportDone();
    public static event ExportDone OnExportDone;

    public GameObject ExportingInProgressPanel;
    public string ExportDefinitionFile = "FigureExportDefinition.json";
    public string ExporterPath;
    public string LastExportPath { get; private set; }

    void OnEnable()
    {
        if (BradazaAppManager.GetCurrentAvatarItemGameObject() != null)
        {
            ShowPanel();
        }
    }

    public void ShowPanel()
    {
        ExportingInProgressPanel.SetActive(true);
        string folder = System.IO.Path.Combine(Application.persistentDataPath, "Exports");
        string name = "export-" + System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
        LastExportPath = folder + "/" + name + ".fbx";
        ExportFigure.OnExportComplete += ExportFigure_OnExportComplete;
        MCSExportControl.RunAllExport(BradazaAppManager.GetCurrentAvatarItemGameObject(),
            System.IO.Path.Combine(Application.streamingAssetsPath, ExportDefinitionFile), folder, name, ExporterPath);
    }

    void ExportFigure_OnExportComplete(string textureFolderPath, int parentJobId)
    {
        ExportFigure.OnExportComplete -= ExportFigure_OnExportComplete;
        UnShowPanel();
        if (OnExportDone != null)
            OnExportDone();
        if (StateControl != null)
            StateControl.CurrentAppState = AppStateControl.AppState.EditAvatar;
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
